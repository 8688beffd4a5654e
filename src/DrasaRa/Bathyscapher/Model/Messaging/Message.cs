/*
 * An immutable popup message holding a type, text, optional button text and icon, and optional
 * submit and cancel callbacks.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Messaging
{
	public class Message
	{
		#region Fields
		
		public readonly MessageType type;
		public readonly string text;
		public readonly string buttonText;
		public readonly Sprite mainIcon;

		/// <summary>
		/// Kept private so the callbacks run only through SubmitMessage and CancelMessage, via
		/// DelegateUtils.SafeInvoke.
		/// </summary>
		private readonly TorroLor.Block onSubmit;
		private readonly TorroLor.Block onCancel;

		#endregion

		#region Public API

		public Message(MessageType type, string text, string buttonText = null, Sprite mainIcon = null
			, TorroLor.Block onSubmit = null, TorroLor.Block onCancel = null)
		{
			this.type = type;
			this.text = text;
			this.buttonText = buttonText;
			this.mainIcon = mainIcon;
			this.onSubmit = onSubmit;
			this.onCancel = onCancel;
		}

		public void SubmitMessage()
		{
			TorroLor.DelegateUtils.SafeInvoke(onSubmit);
		}

		public void CancelMessage()
		{
			TorroLor.DelegateUtils.SafeInvoke(onCancel);
		}
		
		#endregion
	}
}

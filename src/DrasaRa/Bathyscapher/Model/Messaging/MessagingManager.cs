/*
 * Shows queued messages one at a time. The current message is published through a reactive
 * property, and deleting it promotes the next queued message, or null, before OnClose fires.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Messaging
{
	public class MessagingManager
	{
		#region Fields
		
		private Queue<Message> 			messages 	= new Queue<Message>();
		private ReactiveProperty<Message> message 	= new ReactiveProperty<Message>();
		
		private Subject<TorroLor.Null> onClose 	= new Subject<TorroLor.Null>();
		#endregion
		
		#region Properties
		
		public IReadOnlyReactiveProperty<Message> Message => message;
		public IObservable<TorroLor.Null> OnClose => onClose;
		
		#endregion

		#region Public API
		
		public MessagingManager()
		{
		}
		
		/// <summary>
		/// Returns false for null. Otherwise the message is queued, and it becomes current
		/// immediately only when nothing is showing.
		/// </summary>
		public bool AddMessage(Message message)
		{
			if (message == null)
				return false;
			
			messages.Enqueue(message);
			if (this.message.Value == null)
				CheckCurrentMessage();

			return true;
		}

		public void DeleteCurrentMessage()
		{
			if (message == null)
				return;
			
			// The next message is set before OnClose fires, so subscribers already see the
			// replacement.
			CheckCurrentMessage();
			onClose.OnNext(null);
		}

		#endregion

		#region Private routine

		private void CheckCurrentMessage()
		{
			if (messages.Count > 0)
			{
				message.Value = messages.Dequeue();
			}
			else
			{
				message.Value = null;
			}
		}

		#endregion
	}
}

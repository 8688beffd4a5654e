/*
 * Serializable short-message data. The sprite name, localization keys and delay are serialized
 * fields, while the click callback, the quantity text and the replaceable flag are NonSerialized
 * and are set only through the constructors.
 */
using System;

namespace DrasaRa.Bathyscapher.Model.Messaging
{
	[Serializable]
	public class ShortMessage
	{
		public ShortMessageType type;
		
		public string spriteName;
		public string titleKey;
		public string textKey;
        public string quantityIconSpriteName;

		public float delay;
		
		[NonSerialized]
		public bool replaceable;
		
		[NonSerialized]
		public TorroLor.Block 	onClick;
		
		[NonSerialized]
		public string quantity;
        
		public ShortMessage(string spriteName, string title, string text, TorroLor.Block onClick = null ,string quantity = null, string quantityIconSpriteName = null, bool replaceable = false)
		{
			this.spriteName  = spriteName;
			this.titleKey    = title;
			this.textKey     = text;
			this.onClick     = onClick;
            this.quantity    = quantity;
		    this.quantityIconSpriteName = quantityIconSpriteName;
            this.replaceable = replaceable;
		}

		/// <summary>
		/// This typed form leaves the sprite name and text keys null, so the type alone identifies
		/// the content.
		/// </summary>
		public ShortMessage(ShortMessageType type, TorroLor.Block onClick, string quantity = null, bool replaceable = false)
		{
			this.type        = type;
			this.onClick     = onClick;
			this.quantity    = quantity;
			this.replaceable = replaceable;
		}
	}
}

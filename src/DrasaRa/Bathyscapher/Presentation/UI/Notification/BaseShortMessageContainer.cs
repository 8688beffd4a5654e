/*
 * Base view for a short notification. It takes sprites from the "game" atlas held by UICache,
 * localizes the title and body through LocalizationUtils, and shows a quantity badge only when the
 * message carries a quantity string. SetData is the entry point that subclasses override, and it
 * loads the atlas itself if Awake has not done so yet.
 */
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class BaseShortMessageContainer : MonoBehaviour
    {
        
        protected Atlas atlas;
        [SerializeField]
        protected Text title;
        [SerializeField]
        protected Text messageText;
        [SerializeField]
        protected Image icon;
        
        [SerializeField]
        protected GameObject quantity;
        [SerializeField]
        protected Text quantityText;
        [SerializeField]
        protected Image quantityIcon;
        
        private ShortMessage message;

        private RectTransform rectTransform;
        public RectTransform RectTransform
        {
            get
            {
                // Looks up the RectTransform on first access and reuses it afterwards.
                return rectTransform ?? (rectTransform = GetComponent<RectTransform>());
            }
        }
        
        protected virtual void Awake()
        {
            // The atlas is taken here regardless of the message, so SetData can reuse it.
            atlas = UICache.Instance.TakeAtlas("game");
            if (atlas != null && message!= null)
            {
                icon.sprite = atlas[message.spriteName];
                if(!String.IsNullOrEmpty(message.quantity))
                {
                    quantityIcon.sprite = atlas[message.quantityIconSpriteName];
                }
            }
        }

        public virtual void SetData(ShortMessage message)
        {
            // Covers SetData being called before Awake has run.
            if (atlas == null)
            {
                atlas = UICache.Instance.TakeAtlas("game");
            }
            
            icon.sprite = atlas[message.spriteName];

            // The title is upper-cased with the invariant culture, while the body text keeps its
            // localized casing.
            title.text = LocalizationUtils.Instance.GetString(message.titleKey).ToUpperInvariant();
            messageText.text = LocalizationUtils.Instance.GetString(message.textKey);
            
            // A null or empty quantity hides the whole badge. Otherwise the badge shows the raw
            // quantity text and, if the atlas loaded, its icon.
            if (!String.IsNullOrEmpty(message.quantity))
            {
                quantity.SetActive(true);
                quantityText.text = message.quantity;
                if (atlas != null)
                {
                    quantityIcon.sprite = atlas[message.quantityIconSpriteName];
                }
            }
            else
            {
                quantity.SetActive(false);
            }
        }
    }
}

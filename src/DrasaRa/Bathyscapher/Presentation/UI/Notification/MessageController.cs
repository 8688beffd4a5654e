/*
 * Shows one modal alert at a time. SetMessage fills the text, button label and icons, then slides
 * the container up from below while fading in a dimming background. The button submits and the
 * background cancels; both notify the message and slide the alert out, deactivating it after a
 * delay. OnOpen fires when showing starts, and OnClose fires after hiding with the message that
 * was displayed. The current message is cleared just before OnClose, so a handler can set a new
 * one and trigger a fresh Show.
 */
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Resources;
using DrasaRa.Bathyscapher.Views.Buttons;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class MessageController : MonoBehaviour
    {
        
        /// <summary>
        /// Target alpha of the dimming background at the end of Show.
        /// </summary>
        [SerializeField]
        [Range(0, 1)]
        private float backgroundAlpha = 0.88f;

        [SerializeField]
        private Image background;
        [SerializeField]
        private RectTransform messageContainer;
        [SerializeField]
        private string defaultButtonText = "OK";
        [SerializeField]
        private TextButton button;
        [SerializeField]
        private Text messageText;
        [SerializeField]
        private Image mainIcon;
        
        [SerializeField]
        private GameObject activeIconContainer;
        [SerializeField]
        private Image activeIcon;
        [SerializeField]
        private AtlasTag atlasTag;
        [SerializeField]
        private String positiveSpriteName;
        [SerializeField]
        private String negativeSpriteName;
        
        private Sprite positiveSprite;
        private Sprite negativeSprite;

        [SerializeField]
        private Button backgroundButton;

        /// <summary>
        /// Height of the whole alert, used as an offscreen offset: the container starts and ends
        /// alertHeight below its anchor.
        /// </summary>
        private float alertHeight;

        /// <summary>
        /// Child elements whose own Show and Hide transitions run alongside the container's.
        /// </summary>
        private ITransitionAnimatable[] animatableItems;

        private Subject<Message> onOpen = new Subject<Message>();
        public IObservable<Message> OnOpen
        {
            get
            {
                return onOpen;
            }
        }

        private Subject<Message> onClose = new Subject<Message>();
        public IObservable<Message> OnClose
        {
            get
            {
                return onClose;
            }
        }

        private Message message;

        private IDisposable subscription;
        
        private void Awake()
        {
            // Only the button subscription is stored for OnDestroy; the background subscription is
            // bound to this object's lifetime by AddTo.
            subscription = button.OnClickAsObservable().Subscribe(_ =>
            {
                SubmitMessage();
            });

            backgroundButton.OnClickAsObservable().Subscribe(_ =>
            {
                CancelMessage();
            }).AddTo(this);

            animatableItems = GetComponentsInChildren<ITransitionAnimatable>();

            // Measured once in Awake, so later changes to the alert's height are not picked up.
            alertHeight = GetComponent<RectTransform>().rect.height;

            var atlas = UICache.Instance.TakeAtlas("game");
            TakeSprites(atlas);
        }

        private void OnDestroy()
        {
            subscription.SafeUnsubscribe();
        }

        public void SetMessage(Message message)
        {
            this.message = message;


            if (message != null)
            {
                messageText.text = message.text;

                // An empty button text becomes null here so the default label below takes over.
                button.Label = !String.IsNullOrEmpty(message.buttonText) ? message.buttonText.ToUpperInvariant() : null;

                if (message.mainIcon != null)
                {
                    mainIcon.enabled = true;
                    mainIcon.sprite = message.mainIcon;
                }
                else
                {
                    mainIcon.enabled = false;
                }
                
                // A type outside these three cases leaves the previous sprite in place.
                switch (message.type)
                {
                    case MessageType.Positive:
                        activeIcon.sprite = positiveSprite;
                        break;
                    case MessageType.Negative:
                        activeIcon.sprite = negativeSprite;
                        break;
                    case MessageType.Neutral:
                        activeIcon.sprite = null;
                        break;
                }
                
            }
            else
            {
                messageText.text = null;
                button.Label = null;
                activeIcon.sprite = null;
            }
            
            // Both a null message and a missing button text fall back to defaultButtonText in
            // upper case, for example "OK".
            if (String.IsNullOrEmpty(button.Label))
            {
                button.Label = defaultButtonText.ToUpperInvariant();
            }
            
            // The icon container is shown only for Positive or Negative messages, and only when
            // their sprites loaded.
            activeIconContainer.SetActive(activeIcon.sprite != null);

            // When the alert is already active, the new content replaces the old in place, without
            // replaying the show animation or firing OnOpen again.
            if (!gameObject.activeSelf)
            {
                Show();
            }
        }

        /// <summary>
        /// Public so back-press handling can dismiss the alert; like SubmitMessage, it notifies the
        /// message first and then hides.
        /// </summary>
        public void CancelMessage()
        {
            if (message != null)
            {
                message.CancelMessage();
            }
            Hide();
        }

        private void SubmitMessage()
        {
            if (message != null)
            {
                message.SubmitMessage();
            }
            Hide();
        }

        /// <summary>
        /// A missing atlas leaves both sprites null, so the active icon container stays hidden.
        /// </summary>
        private void TakeSprites(Atlas atlas)
        {
            if (atlas == null)
                return;
            
            positiveSprite = atlas[positiveSpriteName];
            negativeSprite = atlas[negativeSpriteName];
        }

        private void Show()
        {
            // OnOpen fires before the object is activated and before any tween starts.
            onOpen.OnNext(message);
            
            // Stops tweens still running on the alert and background before new ones start.
            LeanTween.cancel(gameObject);
            LeanTween.cancel(background.gameObject);

            gameObject.SetActive(true);

            // The container jumps alertHeight below its anchor and rises to zero over 0.4 s after
            // a 0.2 s delay. Meanwhile the background fades from 0 to backgroundAlpha over 0.1 s
            // after a 0.05 s delay.
            messageContainer.anchoredPosition = new Vector2(0f, -alertHeight);
            LeanTween.moveAnchored(messageContainer, Vector2.zero, 0.4f)
                .setEaseOutQuart()
                .setDelay(0.2f);
            
            var color = background.color;
            color.a = 0f;
            background.color = color;
            LeanTween.alphaGraphic(background, backgroundAlpha, 0.1f)
                .setDelay(0.05f);
            
            foreach (var item in animatableItems)
            {
                item.Show();
            }
        }

        private void Hide()
        {
            LeanTween.cancel(gameObject);
            LeanTween.cancel(background.gameObject);

            var position = new Vector2(0f, -alertHeight);
            LeanTween.moveAnchored(messageContainer, position, 0.2f)
                .setEaseInQuart();

            LeanTween.alphaGraphic(background, 0f, 0.1f);
            
            foreach (var item in animatableItems)
            {
                item.Hide();
            }

            // Hided runs after 0.3 s, once the 0.2 s slide and the 0.1 s fade have finished.
            LeanTween.delayedCall(gameObject, 0.3f, Hided);
        }

        private void Hided()
        {
            gameObject.SetActive(false);

            // The field is cleared before OnClose, so handlers see an empty controller but still
            // receive the message that closed.
            var currentMessage = message;
            message = null;
            onClose.OnNext(currentMessage);
        }
    }
}

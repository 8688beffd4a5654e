/*
 * Connects the alert view to the game's messaging model once the app finishes initializing. Each
 * non-null message pushed by MessagingManager is handed to MessageController, and this object
 * listens for back presses while an alert is open. Once the alert is hidden, the current message
 * is deleted from the manager. The object survives scene loads. Its one subscription field first
 * holds the init subscription and then the combined alert subscriptions.
 */
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.BackPress;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Messaging;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class MessageMetaController : MonoBehaviour, IBackPressListener
    {
        [SerializeField]
        private MessageController messageController;
        private BackPressFeature backPressFeature;
        private MessagingManager manager;
        private IDisposable subscription;
        
        private void Awake()
        {
            // An AppController must exist in the scene at Awake; otherwise app is null and the
            // Subscribe call fails.
            var app = FindObjectOfType<AppController>();

            subscription = app.OnInitalizeComplete.Subscribe(AppInitialized);
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            subscription.SafeUnsubscribe();
            if (backPressFeature != null)
            {
                backPressFeature.RemoveListener(this);
            }
        }

        /// <summary>
        /// A back press cancels the alert and returns true, reporting the press as handled.
        /// </summary>
        bool IBackPressListener.OnBackPress()
        {
            messageController.CancelMessage();
            return true;
        }
        
        private void AppInitialized(AppController app)
        {
            backPressFeature = BBGC.Features.GetFeature<BackPressFeature>();
            
            // The init subscription is dropped before the field is replaced by the composite.
            subscription.SafeUnsubscribe();
            manager = app.GameController.MessagingManager;
            
            var sum = new CompositeDisposable();

            messageController.OnOpen.Subscribe(MessageOpen).AddTo(sum);
            messageController.OnClose.Subscribe(MessageClose).AddTo(sum);
            manager.Message.Subscribe(NewMessageCome).AddTo(sum);

            subscription = sum;
        }

        private void NewMessageCome(Message message)
        {
            // Null messages from the stream are ignored, leaving any shown alert in place.
            if (message != null)
            {
                messageController.SetMessage(message);
            }
        }

        private void MessageOpen(Message message)
        {
            backPressFeature.AddListener(this);
        }

        /// <summary>
        /// This runs only after the alert is fully hidden, because OnClose fires from the delayed
        /// Hided step.
        /// </summary>
        private void MessageClose(Message message)
        {
            backPressFeature.RemoveListener(this);
            manager.DeleteCurrentMessage();
        }
    }
}

/*
 * Connects the messaging manager to the on-screen message controller. After the app reports that
 * initialization is complete, the startup subscription is replaced by a composite one. That
 * composite forwards each non-null manager message to ShowMessage. It also registers for back
 * presses while a message is open, and on close it unregisters and tells the manager to delete its
 * current message.
 */
using System;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.BackPress;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Messaging;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    /*
     * Класс,
     * исключительно для gameobject, находящегося на meta scene
     */
    public class ShortMessageMetaController : MonoBehaviour, IBackPressListener
    {
        [SerializeField] private ShortMessageController shortMessageController;
        private BackPressFeature backPressFeature;
        private ShortMessagingManager manager;
        private IDisposable subscription;

        private void Awake()
        {
            // The subscription field first holds only the initialization subscription. The object
            // is kept across scene loads.
            AppController app = FindObjectOfType<AppController>();
            subscription = app.OnInitalizeComplete.Subscribe(AppInitialized);
            DontDestroyOnLoad(this.gameObject);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
            if (backPressFeature != null)
            {
                backPressFeature.RemoveListener(this);
            }
        }

        bool IBackPressListener.OnBackPress()
        {
            shortMessageController.CancelMessage();
            // A back press cancels the message and reports the press as handled.
            return true;
        }

        private void AppInitialized(AppController app)
        {
            backPressFeature = BBGC.Features.GetFeature<BackPressFeature>();

            // The initialization subscription is disposed before the field is reused for the
            // composite, so OnDestroy disposes whichever set is live.
            RxUtils.SafeUnsubscribe(ref subscription);
            manager = app.GameController.ShortMessagingManager;

            CompositeDisposable disposable = new CompositeDisposable();
            this.shortMessageController.OnOpen.Subscribe(MessageOpen).AddTo(disposable);
            this.shortMessageController.OnClose.Subscribe(MessageClose).AddTo(disposable);

            manager.Message.Subscribe(NewMessageCome).AddTo(disposable);

            this.subscription = disposable;
        }

        private void NewMessageCome(ShortMessage message)
        {
            if (message != null)
            {
                this.shortMessageController.ShowMessage(message);
            }
        }

        private void MessageOpen(ShortMessage message)
        {
            backPressFeature.AddListener(this);
        }

        /// <summary>
        /// Runs for every close, including messages with no template and messages dropped while
        /// quests appear.
        /// </summary>
        private void MessageClose(ShortMessage message)
        {
            backPressFeature.RemoveListener(this);
            this.manager.DeleteCurrentMessage();
        }
    }
}

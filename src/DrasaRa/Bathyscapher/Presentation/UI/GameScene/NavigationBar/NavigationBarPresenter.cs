/*
 * Attaches a slide-in navigation bar to whichever top screen implements the navigation handler
 * interface. It gives that screen a reference to the bar and copies the screen's bar type and
 * storage-button flag. Screens without the interface hide the bar, while tutorial message and
 * pointer screens are ignored, so they neither hide nor rebind it. The back button forwards a
 * close request to the current handler, except while the basic tutorial or the new-bathyscaphe
 * tutorial phase is running. Show and Hide slide the bar vertically with LeanTween and track a
 * single tween id.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.Game.UI;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Screen = DrasaRa.Bathyscapher.Presentation.UI.Screens.Screen;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.NavigationBar
{
    [RequireComponent(typeof(RectTransform))]
    public class NavigationBarPresenter : MonoBehaviour, INavigationBar
    {
        [SerializeField] private Button backButton;
        [SerializeField] private NavigationBarBackIconController backIconController;
        [SerializeField] private StorageButtonPresenter storagePresenter;

        [SerializeField] private float moveTime = 0.150f;

        private RectTransform rectTrasform;

        /// <summary>
        /// showed tracks the animation state and starts false, so Awake deactivates the bar until a
        /// handler screen appears. visible tracks the requested state.
        /// </summary>
        private bool showed = false;

        private TutorialManager tutorialManager;

        private CompositeDisposable disposable = new CompositeDisposable();

        private SoundManager soundManager;
        private ScreenSystem system;

        private INavigationBarHandler handler;
        private NavigationBarType barType;
        private bool visible = false;

        private int tweenId = -1;

        private bool holdEnabled = true;

        [Inject]
        private void Init(ScreenSystem system, SoundManager soundManager, TutorialManager tutorialManager)
        {
            this.soundManager = soundManager;
            this.system = system;
            this.tutorialManager = tutorialManager;
        }

        private void Awake()
        {
            rectTrasform = GetComponent<RectTransform>();

            system.OnScreenOnTop.Subscribe(OnScreenShowed).AddTo(disposable);
            system.OnAllScreenClosed.Subscribe(OnAllScreenClosed).AddTo(disposable);

            backButton.OnClickAsObservable().Subscribe(_ => OnCloseButtonClicked()).AddTo(disposable);

            gameObject.SetActive(showed);
        }

        public NavigationBarType BarType
        {
            get => barType;
            set
            {
                if (barType == value)
                    return;

                barType = value;
                ChangeBackButton();
            }
        }

        public bool Visible
        {
            get => visible;
            set
            {
                // Equal values return early, so Show or Hide runs only on an actual change; Show
                // and Hide also guard on showed.
                if (visible == value)
                    return;

                visible = value;

                if (Visible == true)
                    Show();
                else
                    Hide();
            }
        }

        public bool HoldEnabled
        {
            get => holdEnabled;
            set
            {
                if (holdEnabled == value)
                    return;

                holdEnabled = value;
                storagePresenter.gameObject.SetActive(holdEnabled);
            }
        }

        private void OnDestroy()
        {
            disposable?.Dispose();
            disposable = null;

            CancelTween();
        }

        private void OnScreenShowed(Screen screen)
        {
            // Tutorial overlay screens leave the current binding and visibility untouched.
            if (screen.Type == ScreenType.TutorialMessage || screen.Type == ScreenType.TutorialPointer)
                return;

            var showedHandler = screen as INavigationBarHandler;

            // While the basic tutorial is unfinished, a Store screen that is already the handler
            // returns here. The bar keeps its current state instead of being rebound and having
            // its settings read again.
            if (tutorialManager.State.BasicTutorialCompleted == false && screen.Type == ScreenType.Store &&
                handler == showedHandler)
                return;

            // The same early return applies to the Store handler while the bathyscaphe gift is
            // done but its tutorial is not.
            if (tutorialManager.State.NewBathyscapheGiftCompleted == true &&
                tutorialManager.State.NewBathyscapheTutorialCompleted == false
                && screen.Type == ScreenType.Store && handler == showedHandler)
                return;

            if (showedHandler == null)
            {
                handler = null;
                Visible = false;
                return;
            }

            // The previous handler's bar reference is cleared before the new handler is bound.
            if (handler != null)
                handler.NavigationBar = null;
            Visible = true;
            handler = showedHandler;
            handler.NavigationBar = this;
            // The BarType and HoldEnabled setters act only on a change, so rebinding a screen with
            // the same settings does nothing further.
            BarType = handler.NavBarType;
            HoldEnabled = handler.HoldEnabled;
        }

        private void OnAllScreenClosed(Null @null)
        {
            handler = null;
            Visible = false;
        }

        private void OnCloseButtonClicked()
        {
            // The back button does nothing while the basic tutorial is incomplete, or while the
            // gift is collected but the new-bathyscaphe tutorial is unfinished. No tap sound plays
            // in those cases either.
            if (tutorialManager.State.BasicTutorialCompleted == false ||
                (tutorialManager.State.NewBathyscapheGiftCompleted == true &&
                 tutorialManager.State.NewBathyscapheTutorialCompleted == false))
                return;

            soundManager.Play(TypesOfSound.Tap);
            // handler may be null after a non-handler screen has come on top or after a close-all
            // event.
            handler?.NavigationBarCloseRequest();
        }

        private void Show()
        {
            if (showed == true)
                return;

            showed = true;
            CancelTween();
            // Reactivated before sliding up to the anchor, since Hided deactivates the object.
            gameObject.SetActive(true);

            tweenId = LeanTween.moveAnchored(rectTrasform, Vector2.zero, moveTime).setEaseInQuad().setOnComplete(Showed)
                .uniqueId;
        }

        private void Hide()
        {
            if (showed == false)
                return;

            showed = false;
            CancelTween();
            // Slides down by the bar's own height, e.g. an 80-unit bar to (0, -80); Hided then
            // deactivates it.
            tweenId = LeanTween.moveAnchored(rectTrasform, new Vector2(0, -rectTrasform.rect.height), moveTime)
                .setEaseOutQuad().setOnComplete(Hided).uniqueId;
        }

        private void Showed()
        {
            CancelTween();
        }

        private void Hided()
        {
            gameObject.SetActive(false);
            CleanTween();
        }

        private void ChangeBackButton()
        {
            backIconController.UpdateIcon(barType);
        }

        private void CancelTween()
        {
            if (tweenId < 0)
                return;

            LeanTween.cancel(tweenId);
            CleanTween();
        }

        private void CleanTween()
        {
            tweenId = -1;
        }
    }
}

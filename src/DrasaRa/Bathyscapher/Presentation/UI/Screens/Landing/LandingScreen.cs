/*
 * Landing screen whose buttons open other screens, with animated background and child bubbles on
 * show and hide. Show fades the background in and calls Showed when that fade ends, while each
 * BubbleMovingController child flies in. Hide fades the background out and counts the bubbles down
 * through their hide callbacks, calling Hided only after the last one finishes. Each navigation
 * button plays a tap, requests its target screen and then closes this one.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Landing
{
    using DrasaRa.Bathyscapher.Audio;
    using DrasaRa.Bathyscapher.Model.Gaming.Details;
    using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;

    using UniRx;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    public sealed class LandingScreen : Screens.Screen, INavigationBarHandler
    {
        [SerializeField]
        private Button bathyscapheButton;

        [SerializeField]
        private Button bathyscapheStoreButton;

        [SerializeField]
        private Button effectsButton;

        [SerializeField]
        private Button bonusButton;

        [SerializeField]
        private Button mapButton;

        [SerializeField]
        private Button fleetButton;

        [SerializeField]
        private Image background;

        private AppController appController;
        private SoundManager soundManager;

        private BubbleMovingController[] bubbles;
        /// <summary>
        /// Number of bubbles whose hide animation is still running. Hide resets it to the bubble
        /// count, and each completion callback decrements it.
        /// </summary>
        private int bubblesForHide;

        public override ViewModel.UI.Screens.ScreenType Type { get { return ViewModel.UI.Screens.ScreenType.Landing; } }
        public override bool IsHeavyScreen { get { return true; } }

        INavigationBar INavigationBarHandler.NavigationBar { get; set; }
        NavigationBarType INavigationBarHandler.NavBarType { get { return NavigationBarType.Close; } }
        bool INavigationBarHandler.HoldEnabled { get { return true; } }

        [Inject]
        private void Inject(AppController appController, SoundManager soundManager)
        {
            this.appController = appController;
            this.soundManager = soundManager;
        }

        protected override void Awake()
        {
            base.Awake();

            // Collected once in Awake and reused by every Show and Hide.
            this.bubbles = this.GetComponentsInChildren<BubbleMovingController>();

            this.bathyscapheButton.OnClickAsObservable().Subscribe(this.OnBathyscapheButtonClicked).AddTo(this);
            this.bathyscapheStoreButton.OnClickAsObservable().Subscribe(this.OnBathyscapheStoreButtonClicked).AddTo(this);
            this.effectsButton.OnClickAsObservable().Subscribe(this.OnEffectsButtonClicked).AddTo(this);
            this.bonusButton.OnClickAsObservable().Subscribe(this.OnBonusButtonClicked).AddTo(this);
            this.mapButton.OnClickAsObservable().Subscribe(this.OnMapButtonClicked).AddTo(this);
            this.fleetButton.OnClickAsObservable().Subscribe(this.OnFleetButtonClicked).AddTo(this);

            // Deactivates the screen right after wiring, so it stays hidden until it is shown.
            this.gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.Show();

            LeanTween.cancel(this.background.gameObject);
            // Showed is deferred until the 0.05 s background fade completes.
            LeanTween.alphaGraphic(this.background, 1f, 0.05f).setOnComplete(this.Showed);

            foreach (var bubbleScreenMover in this.bubbles)
            {
                bubbleScreenMover.Move();
            }
        }

        public override void Hide(bool remove)
        {
            base.Hide(remove);

            LeanTween.cancel(this.background.gameObject);
            LeanTween.alphaGraphic(this.background, 0f, 0.3f);

            // With 3 bubbles the counter goes 3, 2, 1, 0, and Hided runs on the third completion.
            // This immediate CheckHide covers a screen with no bubbles, where no callback would
            // ever arrive.
            this.bubblesForHide = this.bubbles.Length;
            this.CheckHide();

            foreach (var bubbleScreenMover in this.bubbles)
            {
                bubbleScreenMover.Hide(() =>
                {
                    this.bubblesForHide--;
                    this.CheckHide();
                });
            }
        }

        void INavigationBarHandler.NavigationBarCloseRequest()
        {
            // Closing from the navigation bar closes all screens, not just this one.
            this.screenSystem.CloseAllScreens();
        }

        private void OnBathyscapheButtonClicked(UniRx.Unit _)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            // The only difference from the store button handler is this flag: false here, true
            // there.
            this.screenSystem.ShowBathyscapheStore(DetailType.None, false);
            // The target screen is requested before this one closes.
            this.CloseCurrentScreen();
        }

        private void OnBathyscapheStoreButtonClicked(UniRx.Unit _)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.screenSystem.ShowBathyscapheStore(DetailType.None, true);
            this.CloseCurrentScreen();
        }

        private void OnEffectsButtonClicked(UniRx.Unit _)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.screenSystem.ShowEffectsScreen();
            this.CloseCurrentScreen();
        }

        private void OnBonusButtonClicked(UniRx.Unit _)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.screenSystem.ShowLuckyWheel();
            this.CloseCurrentScreen();
        }

        private void OnMapButtonClicked(UniRx.Unit _)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.screenSystem.ShowMap();
            this.CloseCurrentScreen();
        }

        private void OnFleetButtonClicked(UniRx.Unit _)
        {
            this.soundManager.Play(TypesOfSound.Tap);
            this.appController.OpenClans();
            this.CloseCurrentScreen();
        }

        private void CheckHide()
        {
            if (this.bubblesForHide <= 0)
            {
                this.Hided();
            }
        }
    }
}

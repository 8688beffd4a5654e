/*
 * Slides the right bar in from the right edge and out to it. Visibility requests go through
 * Visible, which calls TryToShow or TryToHide; these check IsShowBlocked and IsHideBlocked. Show
 * and Hide then keep a request counter, so the bar slides out only after as many Hide calls as
 * Show calls. Screen, offline statistic, teleport and messaging events all funnel into CheckShow,
 * which drops the current handler and recomputes visibility. A handler screen coming on top
 * instead sets Visible to true.
 */
using UnityEngine;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UnityEngine.UI;
using UniRx;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.OfflineStatistic;
using DrasaRa.Bathyscapher.ViewModel.UI.RightBar;
using DrasaRa.Bathyscapher.Model.Messaging;
using Zenject;
using Screen = DrasaRa.Bathyscapher.Presentation.UI.Screens.Screen;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene
{
    public class RightBarPresenter : MonoBehaviour
    {
        [SerializeField] private OfflineStatisticController offlineController;

        [SerializeField] float moveTime = 0.150f;

        /// <summary>
        /// Counts Show calls not yet matched by Hide; Hide clamps it at zero. Show, Show, Hide
        /// leaves 1, so the bar stays in; one more Hide reaches 0 and slides it out.
        /// </summary>
        private int showRequests;

        private RectTransform rectTransform;
        private RectTransform RectTransform
        {
            get => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        }

        private ScreenSystem system;
        private IGamingManager gamingManager;
        private TutorialManager tutorialManager;

        private IRightBarHandler handler;
        private MessagingManager messaginManager;

        [Inject]
        void Init(ScreenSystem system, IGamingManager gamingManager, TutorialManager tutorialManager, MessagingManager messagingManager)
        {
            this.system = system;
            this.gamingManager = gamingManager;
            this.tutorialManager = tutorialManager;
            this.messaginManager = messagingManager;
        }

        private void Awake()
        {
            system.OnScreenOnTop.Subscribe(OnScreenShowed).AddTo(this);

            system.OnAllScreenClosed.Subscribe(_ => CheckShow()).AddTo(this);

            if (offlineController != null)
            {
                offlineController.OnStatisticShowed.Subscribe(_ => CheckShow()).AddTo(this);
                offlineController.OnStatisticHided.Subscribe(_ => CheckShow()).AddTo(this);
            }

            gamingManager.OnTeleportShowStarted.Subscribe(_ => CheckShow()).AddTo(this);
            gamingManager.OnTeleportEnded.Subscribe(_ => CheckShow()).AddTo(this);
            messaginManager.OnClose.Subscribe(_ => CheckShow()).AddTo(this);

            // The initial state goes through the Visible setter. Since visible starts true, a true
            // value here does not call TryToShow, and showRequests stays 0.
            Visible = !system.IsHasAnyScreen && !gamingManager.TeleportIsShow;
        }

        private void OnScreenShowed(Screen screen)
        {
            var showedHandler = screen as IRightBarHandler;

            // Any non-handler screen on top clears the handler and requests hiding, subject to
            // IsHideBlocked.
            if (showedHandler == null)
            {
                handler = null;
                Visible = false;
                return;
            }

            // The previous handler's bar reference is cleared before the new handler is stored.
            if (handler != null)
                handler.RightBar = null;
            handler = showedHandler;

            Visible = true;
        }

        /// <summary>
        /// While a handler screen is on top, an open screen or offline statistic does not block;
        /// teleports and the unfinished tutorials always do.
        /// </summary>
        bool IsShowBlocked => (offlineController != null && offlineController.Showed == true && handler == null) ||
                              (system.IsHasAnyScreen == true && handler == null) ||
                              (gamingManager.TeleportIsShow == true || tutorialManager.State.BasicTutorialCompleted == false) || tutorialManager.CanShowNewBathyscapheTutorial;

        /// <summary>
        /// Hiding is held off while the tutorial reports quests appearing. The request is dropped,
        /// not queued, because visible has already changed to false.
        /// </summary>
        bool IsHideBlocked => tutorialManager.State.QuestsAppearOnProcess;

        private void CheckShow()
        {
            // Clearing handler first makes IsShowBlocked treat any open screen or shown offline
            // statistic as blocking.
            handler = null;

            if (IsShowBlocked)
                Visible = false;
            else
                Visible = true;
        }

        private void OnDestroy()
        {
            CancelTween();
        }

        public void Show()
        {
            showRequests++;
            // Only the first outstanding request starts the slide; later ones are only counted.
            if (showRequests > 1)
                return;

            CancelTween();
            gameObject.SetActive(true);
            tweenId = LeanTween.moveAnchoredX(RectTransform, 0, moveTime).setEaseInQuad().setOnComplete(Showed).uniqueId;
        }

        public void Hide()
        {
            showRequests = Mathf.Max(showRequests - 1, 0);
            if (showRequests > 0)
                return;

            CancelTween();
            // Moves anchored x right by the bar's width, e.g. to 200 for a 200-wide bar; Hided
            // then deactivates it.
            tweenId = LeanTween.moveAnchoredX(RectTransform, RectTransform.rect.width, moveTime).setEaseOutQuad()
                .setOnComplete(Hided).uniqueId;
        }
        
        
        /// <summary>
        /// -1 marks that no tween is running, for CancelTween.
        /// </summary>
        private int tweenId = -1;

        private bool visible = true;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;

                visible = value;
                if (visible)
                    TryToShow();
                else
                    TryToHide();
            }
        }

        private void TryToShow()
        {
            if (IsShowBlocked)
                return;

            Show();
        }

        private void TryToHide()
        {
            if (IsHideBlocked)
                return;

            Hide();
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

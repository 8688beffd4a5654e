/*
 * Slides the top bar in and out in response to screen, offline statistics, teleport and messaging
 * events. Visible is the wanted state; its setter calls TryToShow or TryToHide, which check the
 * blocking rules before calling Show or Hide. Show and Hide keep a request count, so only the
 * first Show and the Hide that brings the count to zero animate. A top screen implementing
 * ITopBarHandler receives this bar through its ITopBar property and keeps it visible.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.OfflineStatistic;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.ViewModel.UI.TopBar;
using UniRx;
using UnityEngine;
using Zenject;
using Screen = DrasaRa.Bathyscapher.Presentation.UI.Screens.Screen;


namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.TopBar
{
    [RequireComponent(typeof(RectTransform))]
    public class TopBarPresenter : MonoBehaviour, ITopBar
    {
        #region editor
        
        [SerializeField]
        private OfflineStatisticController offlineController;
        
        #endregion
        
        [SerializeField]
        private float moveTime = 0.15f;

        private RectTransform rectTrasform;
        private ScreenSystem system;
        private IGamingManager gamingManager;
        private TutorialManager tutorialManager;
        private MessagingManager messaginManager;
        /// <summary>
        /// LeanTween id of the running slide, or -1 when there is none.
        /// </summary>
        private int tweenId = -1;
        /// <summary>
        /// Show calls not yet balanced by Hide; Hide clamps it so it never goes below zero.
        /// </summary>
        private int showRequests;
        private ITopBarHandler handler;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the offline statistics and open screens block
        /// only when no handler screen owns the bar. Teleport and the tutorial states block in
        /// every case.
        /// </summary>
        private bool IsShowBlocked => offlineController != null && offlineController.Showed && handler == null
                                      || system.IsHasAnyScreen && handler == null
                                      || gamingManager.TeleportIsShow 
                                      || !tutorialManager.State.BasicTutorialCompleted
                                      || tutorialManager.CanShowNewBathyscapheTutorial;

        /// <summary>
        /// While quests are appearing in the tutorial, the bar is not hidden.
        /// </summary>
        private bool IsHideBlocked => tutorialManager.State.QuestsAppearOnProcess;
        private bool visible = true;

        public bool Visible
        {
            get { return visible; }
            set
            {
                // Assigning the same value again is ignored. Since visible starts true, a true
                // assignment before any Show triggers nothing.
                if(visible == value) return;
                visible = value;
                if (visible)
                {
                    TryToShow();
                }
                else
                {
                    TryToHide();
                }
            }
        }

        [Inject]
        private void Init(ScreenSystem system, IGamingManager gamingManager, TutorialManager tutorialManager, MessagingManager messagingManager)
        {
            this.system = system;
            this.gamingManager = gamingManager;
            this.tutorialManager = tutorialManager;
            messaginManager = messagingManager;
        }

        private void Start()
        {
            rectTrasform = GetComponent<RectTransform>();

            // Subscriptions are tied to this component through AddTo(this) and end when it is
            // destroyed.
            system.OnScreenOnTop.Subscribe(OnScreenShowed).AddTo(this);
            system.OnAllScreenClosed.Subscribe(_ => CheckShow()).AddTo(this); 
            if(offlineController != null)
            {
                offlineController.OnStatisticShowed.Subscribe(_ => CheckShow()).AddTo(this);
                offlineController.OnStatisticHided.Subscribe(_ => CheckShow()).AddTo(this);
            }
            gamingManager.OnTeleportShowStarted.Subscribe(_ => CheckShow()).AddTo(this);
            Observable.Merge(gamingManager.OnTeleportEnded, messaginManager.OnClose).Subscribe(_ => CheckShow()).AddTo(this);
            
            // Because visible starts true, only a false result here has an effect: it tries to
            // hide the bar.
            Visible = !system.IsHasAnyScreen && !gamingManager.TeleportIsShow;
        }

        /// <summary>
        /// A plain screen hides the bar, while a handler screen takes it over. The previous
        /// handler's reference is cleared first, so only one screen holds the bar.
        /// </summary>
        private void OnScreenShowed(Screen screen)
        {
            var handler = screen as ITopBarHandler;
            if(handler == null)
            {
                this.handler = null;
                Visible = false;
            }
            else
            {
                if(this.handler != null)
                {
                    this.handler.ITopBar = null;
                }
                this.handler = handler;
                this.handler.ITopBar = this;
                Visible = true;
            }
        }

        private void CheckShow()
        {
            // The handler is dropped before the check, so open screens block the bar unless a new
            // handler arrives through OnScreenOnTop.
            handler = null;
            if (IsShowBlocked)
            {
                Visible = false;
            }
            else
            {
                Visible = true;
            }
        }

        private void OnDestroy()
        {
            CancelTween();
        }

        #region public
       
        /// <summary>
        /// Only the first outstanding request animates, moving the bar to anchored zero; later
        /// calls just increase the count.
        /// </summary>
        public void Show()
        {
            showRequests++;
            if (showRequests > 1)
                return;
            
            CancelTween();
            gameObject.SetActive(true);
            tweenId = LeanTween.moveAnchored(rectTrasform, Vector2.zero, moveTime).setEaseInQuad().setOnComplete(Showed).uniqueId;
        }
        /// <summary>
        /// Slides the bar up by its own height and deactivates it on completion, but only when the
        /// count reaches zero.
        /// </summary>
        public void Hide()
        {
            showRequests = Mathf.Max(showRequests - 1, 0);
            if (showRequests > 0)
                return;
            
            CancelTween();
            tweenId = LeanTween.moveAnchored(rectTrasform, new Vector2(0, rectTrasform.rect.height), moveTime)
                .setEaseOutQuad().setOnComplete(Hided).uniqueId;
        }
        #endregion

        /// <summary>
        /// A pending request means the bar is already shown or showing, so nothing is added to the
        /// count.
        /// </summary>
        private void TryToShow()
        {
            if (showRequests > 0)
                return;
            
            if (!IsShowBlocked)
            {
                Show();
            }
        }
        
        private void TryToHide()
        {
            if (!IsHideBlocked)
            {
                Hide();
            }
        }

      
        /// <summary>
        /// Resets the tween id once the slide-in ends.
        /// </summary>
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

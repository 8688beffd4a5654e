/*
 * Slides the main bar down out of view when a screen comes on top or a teleport starts. It slides
 * the bar back to its anchored origin when all screens close or a teleport ends, but only if no
 * screen is open, no teleport is showing and the tutorial has marked resources collected. A single
 * LeanTween id is tracked, so each new slide cancels the one in flight. The showed flag flips when
 * a slide starts, not when it ends, so repeated Show or Hide calls during an animation are
 * ignored.
 */
using System;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UniRx;
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Model.Gaming;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene
{
    [RequireComponent(typeof(RectTransform))]
    public class MainBarPresenter : MonoBehaviour
    {
        [SerializeField] private float moveTime = 0.150f;

        private RectTransform rectTrasform;
        /// <summary>
        /// -1 means no tween is running; CancelTween relies on this to skip the cancel call.
        /// </summary>
        private int tweenId = -1;
        private CompositeDisposable disposable = new CompositeDisposable();
        /// <summary>
        /// Starts true, so the first Hide call animates while a first Show call does nothing.
        /// </summary>
        private bool showed = true;

        private ScreenSystem system;
        private IGamingManager gamingManager;
        private TutorialManager tutorialManager;

        [Inject]
        private void Init(ScreenSystem system, IGamingManager gamingManager, TutorialManager tutorialManager)
        {
            this.system = system;
            this.gamingManager = gamingManager;
            this.tutorialManager = tutorialManager;
        }

        private void Awake()
        {
            rectTrasform = GetComponent<RectTransform>();

            system.OnScreenOnTop.Subscribe(_ => Hide()).AddTo(disposable);
            system.OnAllScreenClosed.Subscribe(_ => TryToShow()).AddTo(disposable);

            gamingManager.OnTeleportShowStarted.Subscribe(_ => Hide()).AddTo(disposable);
            gamingManager.OnTeleportEnded.Subscribe(_ => TryToShow()).AddTo(disposable);
        }

        private void OnDestroy()
        {
            disposable?.Dispose();
            disposable = null;

            CancelTween();
        }

        public void Show()
        {
            if (showed == true)
                return;

            showed = true;
            CancelTween();
            // Activated before the tween because Hided deactivates the object, and the bar must be
            // visible while it slides in.
            gameObject.SetActive(true);

            tweenId = LeanTween.moveAnchored(rectTrasform, Vector2.zero, moveTime).setEaseInQuad().setOnComplete(Showed).uniqueId;
        }

        public void Hide()
        {
            if (showed == false)
                return;

            showed = false;
            CancelTween();
            // The target y is minus the rect height: a 120-unit-tall bar ends at (0, -120), one
            // full height below its anchor.
            tweenId = LeanTween.moveAnchored(rectTrasform, new Vector2(0, -rectTrasform.rect.height), moveTime).setEaseOutQuad().setOnComplete(Hided).uniqueId;
        }

        private void TryToShow()
        {
            if (system.IsHasAnyScreen || gamingManager.TeleportIsShow || tutorialManager.State.ResourcesCollected == false)
                return;

            Show();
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

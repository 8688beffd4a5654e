/*
 * Fades the oxygen pumping screen in on Show and out on Hide over transitionTime, and calls Showed
 * or Hided of the base screen only when each fade completes.
 */
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.OxygenPumping
{
    /// <summary>
    /// Screen that shows the oxygen being pumped in; it fades in and out over its CanvasGroup.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class OxygenPumpingScreen : Screen
    {
        [SerializeField] private float transitionTime = 0.2f;

        private CanvasGroup canvasGroup;

        public override ScreenType Type => ScreenType.OxygenPumping;

        protected override void Awake()
        {
            base.Awake();
            canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Cancelling the tweens keeps a pending Showed or Hided callback from running on a
            // destroyed screen.
            LeanTween.cancel(gameObject);
        }

        public override void Show()
        {
            base.Show();
            // Alpha restarts at zero so every show fades in from fully transparent.
            canvasGroup.alpha = 0;
            LeanTween.alphaCanvas(canvasGroup, 1, transitionTime).setOnComplete(Showed);
        }

        public override void Hide(bool remove)
        {
            base.Hide(remove);
            LeanTween.alphaCanvas(canvasGroup, 0, transitionTime).setOnComplete(Hided);
        }
    }
}

/*
 * Base view for one bathyscaphe detail. It positions itself from a view model, builds a bundle
 * path key, and has a subclass load and draw the art. Setup asks the subclass to load and then
 * runs Install. Install either draws at once or runs a replace animation: the old part slides off
 * screen, SetupView swaps the art, and the part slides back in with a small overshoot.
 * PrepareForSetup can play a short nudge on a part that is already shown before a new one arrives.
 * OnDestroy marks the presenter as disposed, so a load that finishes late does nothing.
 */
using System;
using TorroLor;
using TorroLor.Bundler;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public abstract class DetailPresenter : MonoBehaviour
    {
        /// <summary>
        /// `detail` and `bundle` are set in Setup. UpdateView redraws only when both are set.
        /// </summary>
        protected bool started;
        protected Detail detail;
        protected IBundleProxy bundle;
        
        protected Vector2 pivot = Vector2.zero;

        /// <summary>
        /// Slide positions for the animations: `origin` is the resting anchored position, and the
        /// two offsets come from UpdateAnimationOffsets.
        /// </summary>
        private Vector2 origin;
        private Vector2 moveOutAnimationOffset;
        private Vector2 identationAnimationOffset;
        private RectTransform rect;
        private GameConfiguration gameConfiguration;

        /// <summary>
        /// Corners of this rect's bounds, expressed in the parent's space.
        /// </summary>
        public Vector2 MinPoint => RectTransformUtility.CalculateRelativeRectTransformBounds(Rect.parent, Rect).min;
        public Vector2 MaxPoint => RectTransformUtility.CalculateRelativeRectTransformBounds(Rect.parent, Rect).max;

        /// <summary>
        /// Cached on first use.
        /// </summary>
        protected RectTransform Rect => rect ?? (rect = GetComponent<RectTransform>());
        
        protected IBundleProxy Bundle { get; set; }
        protected bool Disposed { get; private set; }

        protected virtual void Awake()
        {
        }

        [Inject]
        private void Inject(GameConfiguration gameConfiguration)
        {
            this.gameConfiguration = gameConfiguration;
        }


        private void OnDestroy()
        {
            if (Disposed)
            {
                return;
            }

            Disposed = true;

            Bundle = null;
        }

        public void PrepareForSetup(bool animated)
        {
            // The nudge plays only when a detail is already shown, because the offsets depend on
            // its type.
            if (animated && this.detail != null)
            {
                RunPrepareAnimation();
            }
        }

        public void Setup(Detail detail, DetailViewModel viewModel, IBundleProxy bundle, Action onFinish, bool isInstallAnimated)
        {
            // Sibling order sets the drawing order, so zIndex decides which parts overlap which.
            Rect.SetSiblingIndex(viewModel.zIndex);
            Rect.localPosition = viewModel.position;
            Rect.pivot = viewModel.pivot;
            pivot = viewModel.pivot;

            this.detail = detail;
            this.bundle = bundle;
            Bundle = bundle;

            var bathyscapheVisualId = gameConfiguration.collections.bathyscaphes.GetById(detail.baseData.bathyscapheId).visualId;
            // The key is visual id, numeric detail type and level, joined by dashes. Visual id 3,
            // type 2 and level 5 give "3-2-5", which is then placed into the subclass's path
            // template.
            var key = $"{bathyscapheVisualId}-{(int)detail.Type}-{detail.baseData.level}";
            var pathKey = string.Format(DetailPathTemplate, key);

            // Loading is handed to the subclass, which calls Install when it finishes.
            LoadFromBundle(pathKey, () => Install(onFinish, isInstallAnimated));
        }

        public void UpdateView()
        {
            if (detail == null || bundle == null)
            {
                return;
            }

            SetupView();
        }

        private void RunPrepareAnimation()
        {
            UpdateAnimationOffsets();

            // Sequence: move to the indentation with a spring in 0.3s, wait 1.1s, then return to
            // the origin in 0.2s.
            var sequence = LeanTween.sequence();
            sequence.append(LeanTween.moveAnchored(Rect, identationAnimationOffset, 0.3f).setEaseSpring());
            sequence.append(1.1f);
            sequence.append(LeanTween.moveAnchored(Rect, origin, 0.2f).setEaseInOutQuart());
        }

        private void Install(Action onFinish, bool isInstallAnimated)
        {
            // The presenter can be destroyed while its bundle is still loading, so a late callback
            // returns here.
            if (Disposed)
            {
                return;
            }

            if (isInstallAnimated == false)
            {
                SetupView();

                if (onFinish != null)
                {
                    onFinish();
                }

                return;
            }

            // SetupView runs only after the part is off screen, so the art swap isn't visible.
            AnimateMoveOut(() =>
            {
                SetupView();
                AnimateInstall(() =>
                {
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                });
            });
        }

        private void UpdateAnimationOffsets()
        {
            // Captures the resting position each time, so the animations return to wherever the
            // part currently sits.
            origin = Rect.anchoredPosition;

            switch (detail.Type)
            {
                case DetailType.Engine:
                    // Engine example with an origin x of 100: it moves out to x -220, and the
                    // indentation is x 79. The other types use their own axis and direction.
                    moveOutAnimationOffset = new Vector2(origin.x - 320f, origin.y);
                    identationAnimationOffset = new Vector2(origin.x - 21f, origin.y);
                    break;
                case DetailType.Hold:
                    moveOutAnimationOffset = new Vector2(origin.x + 320f, origin.y);
                    identationAnimationOffset = new Vector2(origin.x + 18f, origin.y);
                    break;
                case DetailType.Harvester:
                    moveOutAnimationOffset = new Vector2(origin.x, origin.y + 568f);
                    identationAnimationOffset = new Vector2(origin.x, origin.y + 40f);
                    break;
                case DetailType.Booster:
                    moveOutAnimationOffset = new Vector2(origin.x, origin.y - 568f);
                    identationAnimationOffset = new Vector2(origin.x, origin.y - 39f);
                    break;
            }
        }

        private void AnimateMoveOut(Action onComplete)
        {
            UpdateAnimationOffsets();

            LeanTween.moveLocal(gameObject, moveOutAnimationOffset, 0.67f).setEase(LeanTweenType.easeInBack)
                .setOnComplete(onComplete);
        }

        private void AnimateInstall(Action onComplete)
        {
            // Both tweens start together with different delays. The part reaches the indentation
            // at 0.5s and settles at the origin at 0.8s, when onComplete runs.
            LeanTween.moveLocal(gameObject, identationAnimationOffset, 0.2f).setDelay(0.3f)
                .setEase(LeanTweenType.easeOutQuad);

            LeanTween.moveLocal(gameObject, origin, 0.2f).setDelay(0.6f).setEase(LeanTweenType.easeInQuart)
                .setOnComplete(onComplete);
        }

        protected abstract string DetailPathTemplate { get; }

        protected abstract void LoadFromBundle(string name, Block onComplete);

        protected abstract void SetupView();
    }
}

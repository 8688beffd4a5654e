/*
 * A spinner that fades in with a half turn, keeps doing full turns while shown, then does a half
 * turn and fades out when hidden. A four-value state tracks these phases. Requests that arrive
 * mid-transition are queued in two flags rather than interrupting running tweens. OnShow fires
 * when showing finishes, and OnHide fires after the fade-out.
 */
namespace TorroLor.Clans.View.Loader
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    [RequireComponent(typeof(Image), typeof(RectTransform))]
    internal class CircleLoader : MonoBehaviour
    {
        private Image _image;
        private RectTransform _rectTransform;
        private LoaderState state;
        private bool waitForShowing;
        private bool waitForHiding;

        private UnityEvent onShow = new UnityEvent();
        private UnityEvent onHide = new UnityEvent();

        internal UnityEvent OnShow
        {
            get
            {
                return this.onShow;
            }
        }

        internal UnityEvent OnHide
        {
            get
            {
                return this.onHide;
            }
        }

        /// <summary>
        /// True during transitions too, so a loader that is still fading out counts as working.
        /// </summary>
        internal bool IsWork
        {
            get
            {
                return this.state != LoaderState.Hided;
            }
        }

        private Image Image
        {
            get
            {
                return this._image ?? (this._image = this.GetComponent<Image>());
            }
        }

        private RectTransform RectTransform
        {
            get
            {
                return this._rectTransform ?? (this._rectTransform = this.GetComponent<RectTransform>());
            }
        }

        private void OnDestroy()
        {
            LeanTween.cancel(this.gameObject);
        }

        /// <summary>
        /// From Hided it starts at once; during Hiding it queues a show and cancels any queued
        /// hide; while Showing or Showed it does nothing.
        /// </summary>
        internal void Show()
        {
            if (this.state == LoaderState.Hided)
            {
                this.StartShow();
            }
            else if (this.state == LoaderState.Hiding)
            {
                this.waitForShowing = true;
                this.waitForHiding = false;
            }
        }

        /// <summary>
        /// Mirrors Show: it starts at once from Showed, or queues a hide while Showing; otherwise
        /// it does nothing.
        /// </summary>
        internal void Hide()
        {
            if (this.state == LoaderState.Showed)
            {
                this.StartHide();
            }
            else if (this.state == LoaderState.Showing)
            {
                this.waitForHiding = true;
                this.waitForShowing = false;
            }
        }

        private void StartShow()
        {
            this.waitForShowing = false;
            this.state = LoaderState.Showing;

            // The fade-in and the eased half turn both take 0.3 s, and the end of the turn starts
            // the looping turns.
            LeanTween.alphaGraphic(this.Image, 1.0f, 0.3f);
            LeanTween.rotateAroundLocal(this.RectTransform, Vector3.back, 180.0f, 0.3f)
                .setEaseInQuad()
                .setOnComplete(this.ProcessShow);
        }

        /// <summary>
        /// One full turn every 0.3 s, with the state checked after each turn.
        /// </summary>
        private void ProcessShow()
        {
            LeanTween.rotateAround(this.RectTransform, Vector3.back, 360.0f, 0.3f)
                .setOnComplete(this.CheckForRotate);
        }

        /// <summary>
        /// The first completed turn moves Showing to Showed and fires OnShow once. After that the
        /// loader either turns again or, if a hide was queued, starts hiding. For example, calling
        /// Hide during Showing gives Showed, then OnShow, then StartHide.
        /// </summary>
        private void CheckForRotate()
        {
            if (this.state == LoaderState.Showing)
            {
                this.state = LoaderState.Showed;
                this.onShow.Invoke();
            }

            if (!this.waitForHiding && this.state == LoaderState.Showed)
            {
                this.ProcessShow();
            }
            else if (this.waitForHiding)
            {
                this.StartHide();
            }
        }

        private void StartHide()
        {
            this.waitForHiding = false;
            this.state = LoaderState.Hiding;

            // The fade is delayed by 0.3 s, so it starts as the half turn ends.
            LeanTween.rotateAroundLocal(this.RectTransform, Vector3.back, 180.0f, 0.3f).setEaseOutQuad();
            LeanTween
                .alphaGraphic(this.Image, 0.0f, 0.3f)
                .setDelay(0.3f)
                .setOnComplete(this.OnHideComplete);
        }

        /// <summary>
        /// The state is Hided before a queued show restarts it, and OnHide still fires even when a
        /// new show has just begun.
        /// </summary>
        private void OnHideComplete()
        {
            this.state = LoaderState.Hided;
            if (this.waitForShowing)
            {
                this.StartShow();
            }

            this.onHide.Invoke();
        }

        private enum LoaderState
        {
            Hided, Showing, Showed, Hiding
        }
    }
}

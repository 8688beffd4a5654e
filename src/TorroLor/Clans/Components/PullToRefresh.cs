/*
 * Turns pulling a ScrollRect's content down past reloadOffset into a refresh request.
 * PrepareScroll adds a PullToRefreshHandler to the scroll object to track whether the pointer is
 * held, and listens to scroll changes. It also picks up a PullToRefreshLoader from that object for
 * visual feedback. OnScroll moves the state from Default to OnRefresh and raises OnRefreshStarted,
 * and the owner calls FinishRefresh once its work is done.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TorroLor.Clans.Components
{
    class PullToRefresh : MonoBehaviour
    {
        /// <summary>
        /// Refreshed means the refresh finished while the pointer was still held. A new refresh
        /// then waits for release, so one long pull triggers at most once.
        /// </summary>
        private enum RefreshState
        {
            Default,
            OnRefresh,
            Refreshed
        }

        private const float baseReloadOffset = 75;

        [SerializeField] private ScrollRect scroll;
        [SerializeField] private float reloadOffset = baseReloadOffset;
        private PullToRefreshLoader loader;
        private RefreshState state;

        /// <summary>
        /// Set by Start. Until then the Scroll setter only stores the value, and Start attaches it.
        /// </summary>
        private bool started;
        private bool pressed;

        private UnityEvent onRefreshStarted = new UnityEvent();

        internal ScrollRect Scroll
        {
            get => scroll;
            set
            {
                // The old scroll is detached first, so it keeps no listener, handler or running
                // loader.
                ResetScroll();
                scroll = value;
                if (started)
                {
                    PrepareScroll();
                }
            }
        }
        internal bool OnRefresh => state == RefreshState.OnRefresh;

        internal UnityEvent OnRefreshStarted => onRefreshStarted;

        private void Start()
        {
            started = true;
            if (Scroll != null)
            {
                PrepareScroll();
            }
        }

        internal void FinishRefresh()
        {
            if (!OnRefresh)
            {
                return;
            }

            if (pressed)
            {
                state = RefreshState.Refreshed;
            }
            else
            {
                state = RefreshState.Default;
            }

            if (loader != null)
            {
                loader.OnFinishRefresh();
            }
        }

        private void PrepareScroll()
        {
            if (scroll == null)
            {
                return;
            }

            scroll.onValueChanged.AddListener(OnScroll);

            var handler = scroll.gameObject.AddComponent<PullToRefreshHandler>();
            // Pointer down and drag begin both count as a press, and pointer up and drag end both
            // count as a release.
            handler.OnPointerDown.AddListener(OnPressDown);
            handler.OnBeginDrag.AddListener(OnPressDown);
            handler.OnPointerUp.AddListener(OnPressUp);
            handler.OnEndDrag.AddListener(OnPressUp);

            loader = scroll.GetComponent<PullToRefreshLoader>();
        }

        private void ResetScroll()
        {
            if (scroll == null)
            {
                return;
            }

            scroll.onValueChanged.RemoveListener(OnScroll);

            var handler = scroll.gameObject.GetComponent<PullToRefreshHandler>();
            if (handler != null)
            {
                Destroy(handler);
            }

            if (loader != null)
            {
                loader.OnFinishRefresh();
            }
            loader = null;
        }

        private void OnScroll(Vector2 value)
        {
            if (!pressed || state != RefreshState.Default)
            {
                return;
            }

            // Pulling the content down makes anchoredPosition.y negative, so yOffset grows with
            // the pull.
            var yOffset = -Scroll.content.anchoredPosition.y;
            if (loader != null)
            {
                var loaderValue = 0f;
                if (reloadOffset != 0)
                {
                    // Progress starts at half the offset and reaches 1 at the full offset. With an
                    // offset of 75, a pull of 56.25 gives (56.25 - 37.5) / 75 * 2 = 0.5.
                    loaderValue = Mathf.Clamp01((yOffset - reloadOffset / 2) / reloadOffset * 2f);
                }
                loader.SetRefreshReady(loaderValue);
            }

            if (yOffset < reloadOffset)
            {
                return;
            }

            // Reached only in Default with the pointer held, so no second refresh starts until
            // FinishRefresh runs.
            state = RefreshState.OnRefresh;
            onRefreshStarted.Invoke();
            if (loader != null)
            {
                loader.OnStartRefresh();
            }
        }

        private void OnPressDown()
        {
            pressed = true;
        }

        private void OnPressUp()
        {
            // Pointer up and drag end can both arrive for one release. This check makes the second
            // one do nothing.
            if (!pressed)
            {
                return;
            }

            pressed = false;
            if (state == RefreshState.Refreshed)
            {
                state = RefreshState.Default;
            }

            if (loader != null)
            {
                // Zero progress clears the pull feedback on release.
                loader.SetRefreshReady(0);
            }
        }
    }
}

/*
 * PullToRefreshLoader that shows pull progress as the alpha of loaderImage and runs a CircleLoader
 * during a refresh. Starting a refresh locks the ScrollRect. Scrolling is restored, and the
 * content tweened back to zero over 0.2 seconds, only once the loader reports it has hidden.
 */
using TorroLor.Clans.View.Loader;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Components
{
    class CirclePullToRefreshLoader : PullToRefreshLoader
    {
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private CircleLoader loader;
        [SerializeField] private Image loaderImage;

        private void Start()
        {
            loader.OnHide.AddListener(EnableScroll);
        }
        
        private void OnDestroy()
        {
            // Cancels the return tween so it does not keep animating content that is being torn
            // down.
            LeanTween.cancel(scroll.content.gameObject);
        }

        internal override void SetRefreshReady(float value)
        {
            // Ignored while the loader runs, so pull progress does not change the image alpha
            // mid-refresh.
            if (loader.IsWork)
            {
                return;
            }

            var color = loaderImage.color;
            color.a = value;
            loaderImage.color = color;
        }

        internal override void OnStartRefresh()
        {
            loader.Show();
            scroll.enabled = false;
        }

        internal override void OnFinishRefresh()
        {
            loader.Hide();
        }

        private void EnableScroll()
        {
            scroll.enabled = true;
            LeanTween.moveAnchored(scroll.content, Vector2.zero, 0.2f).setEaseOutQuad();
        }
    }
}

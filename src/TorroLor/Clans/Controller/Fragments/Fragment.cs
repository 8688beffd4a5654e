/*
 * Base behaviour shared by the clan screens. Start connects the back button to
 * FragmentsController.Close, connects the retry button to the stored retry block, and hides the
 * error view. Subclasses use ShowLoader and HideLoader around their loading, and call ShowError
 * with the block to run again. A retry click hides the error view and runs that block once.
 */
using TorroLor.Clans.View.Loader;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments
{
    /// <summary>
    /// Base of the clan screens: a scroll view, a back button, a loader with a title over a
    /// background, and an error view with a retry button.
    /// </summary>
    internal abstract class Fragment : MonoBehaviour
    {
        [SerializeField] private ScrollRect scroll = null;
        [SerializeField] private Button backButton = null;
        [SerializeField] private CircleLoader loader = null;
        [SerializeField] private Text loaderTitle = null;
        [SerializeField] private Image loaderBackground = null;
        [SerializeField] private GameObject errorView = null;
        [SerializeField] private Button retryButton = null;
        /// <summary>
        /// Seconds the loader stays before the loaded content or an error replaces it.
        /// </summary>
        [SerializeField] protected float loaderDelay = 0.5f;

        /// <summary>
        /// Block that the next retry click runs. ShowError replaces any earlier one, and the retry
        /// click clears it.
        /// </summary>
        private Block retry;

        internal abstract FragmentKind Kind { get; }

        internal FragmentsController FragmentsController { get; set; }

        /// <summary>
        /// Set when Unity destroys the object, so subclasses can tell that a late callback belongs
        /// to a screen that is gone.
        /// </summary>
        protected bool Disposed { get; private set; }

        protected ScrollRect Scroll => scroll;

        protected virtual void Start()
        {
            if (backButton != null)
            {
                // The lambda reads FragmentsController only when the button is clicked, so the
                // property must be set before the first click. FragmentsController.Show sets it
                // right after Instantiate.
                backButton.onClick.AddListener(() => FragmentsController.Close(this));
            }
            if (retryButton != null)
            {
                retryButton.onClick.AddListener(OnRetryClick);
            }
            if (errorView != null)
            {
                // The error view starts hidden whatever its state in the prefab, and only
                // ShowError brings it back.
                errorView.SetActive(false);
            }
        }

        protected virtual void OnDestroy()
        {
            Disposed = true;
        }

        /// <summary>
        /// Each loader element is optional. Missing references are skipped, so a prefab can show a
        /// loader without a title or background.
        /// </summary>
        protected void ShowLoader(string title, Color background)
        {
            if (loaderTitle != null)
            {
                loaderTitle.text = title;
            }
            if (loaderBackground != null)
            {
                loaderBackground.color = background;
            }
            if (loader != null)
            {
                loader.Show();
            }
        }

        protected void HideLoader()
        {
            if (loader != null)
            {
                loader.Hide();
            }
        }

        protected void ShowError(Block retry)
        {
            this.retry = retry;
            if (errorView != null)
            {
                errorView.SetActive(true);
            }
        }

        private void OnRetryClick()
        {
            errorView.SetActive(false);
            // The block is copied and the field cleared before invoking it. If the block calls
            // ShowError again, the new retry it stores stays in place for the next click.
            Block block = retry;
            retry = null;
            DelegateUtils.SafeInvoke(block);
        }
    }
}

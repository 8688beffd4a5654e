using UnityEngine;

namespace TorroLor.Utils.Components
{
    /// <summary>
    /// Swaps a button's label for a loader while its request runs; on stop the loader goes, a
    /// success mark shows for a success, and the label comes back unless it is to stay hidden.
    /// </summary>
    internal class ButtonLoaderAnimator : MonoBehaviour
    {
        [SerializeField] private GameObject label = null;
        [SerializeField] private GameObject loader = null;
        [SerializeField] private GameObject successMark = null;

        internal bool LoadingStarted { get; private set; }

        internal void StartLoadingAnimation(Block onStarted)
        {
            LoadingStarted = true;
            SetActive(label, false);
            SetActive(successMark, false);
            SetActive(loader, true);
            DelegateUtils.SafeInvoke(onStarted);
        }

        /// <summary>
        /// delay is in seconds; onStopped comes after it.
        /// </summary>
        internal void StopLoadingAnimation(int delay, bool success, bool keepLabelHidden, Block onStopped)
        {
            LoadingStarted = false;
            LeanTween.delayedCall(gameObject, delay, () =>
            {
                SetActive(loader, false);
                SetActive(successMark, success);
                SetActive(label, !keepLabelHidden);
                DelegateUtils.SafeInvoke(onStopped);
            });
        }

        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }
    }
}

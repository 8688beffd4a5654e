using System.Collections;
using UnityEngine;

namespace TorroLor.GameCore.Views
{
    /// <summary>
    /// A mark pinned to an edge of a list, shown while the item it stands for is scrolled past that
    /// edge. Animated changes fade its CanvasGroup; without one the change is immediate.
    /// </summary>
    public class EdgeAnchoredMark : MonoBehaviour
    {
        [SerializeField]
        private float fadeDuration = 0.2f;

        private CanvasGroup canvasGroup;
        private Coroutine fading;
        private bool shown;

        public void Show(bool animated)
        {
            SetShown(true, animated);
        }

        public void Hide(bool animated)
        {
            SetShown(false, animated);
        }

        /// <summary>
        /// Repeating the current state does nothing, so per-scroll calls don't restart the fade.
        /// </summary>
        private void SetShown(bool show, bool animated)
        {
            if (show == shown && fading == null && gameObject.activeSelf == show)
            {
                return;
            }
            shown = show;
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
            }
            if (fading != null)
            {
                StopCoroutine(fading);
                fading = null;
            }
            if (show)
            {
                gameObject.SetActive(true);
            }
            if (!animated || canvasGroup == null || !gameObject.activeInHierarchy)
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = show ? 1f : 0f;
                }
                gameObject.SetActive(show);
                return;
            }
            fading = StartCoroutine(Fade(show ? 1f : 0f));
        }

        private IEnumerator Fade(float target)
        {
            var start = canvasGroup.alpha;
            for (float time = 0f; time < fadeDuration; time += Time.deltaTime)
            {
                canvasGroup.alpha = Mathf.Lerp(start, target, time / fadeDuration);
                yield return null;
            }
            canvasGroup.alpha = target;
            fading = null;
            gameObject.SetActive(target > 0f);
        }
    }
}

using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.OxygenPumping
{
    /// <summary>
    /// Air hoses of the pumping view: each pump swells every hose and lets it go back within the
    /// given time.
    /// </summary>
    public class HosesController : MonoBehaviour
    {
        [SerializeField] private RectTransform[] hoses;
        [SerializeField] private Vector3 pumpedScale = new Vector3(1.1f, 1.1f, 1f);

        private void OnDestroy()
        {
            foreach (var hose in hoses)
            {
                LeanTween.cancel(hose.gameObject);
            }
        }

        /// <summary>
        /// Half the time swelling, half going back to the normal scale.
        /// </summary>
        public void AnimatePumping(float time)
        {
            foreach (var hose in hoses)
            {
                LeanTween.cancel(hose.gameObject);
                hose.localScale = Vector3.one;
                var sequence = LeanTween.sequence();
                sequence.append(LeanTween.scale(hose, pumpedScale, time / 2).setEaseOutQuad());
                sequence.append(LeanTween.scale(hose, Vector3.one, time / 2).setEaseInQuad());
            }
        }
    }
}

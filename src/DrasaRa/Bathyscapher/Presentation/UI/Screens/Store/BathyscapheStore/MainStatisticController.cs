/*
 * Scales every statistic on a store card by how close the card is horizontally to a center point.
 * It also passes the selected bathyscaphe down to each statistic. SetPositionData supplies the
 * center and the falloff distance. LateUpdate then recomputes the factor every frame and pushes it
 * only when it changes.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
    public class MainStatisticController : MonoBehaviour
    {
        [SerializeField] private BaseStatistic[] statistics;
        public float scaleTime = .2f;
        public float stepTime = .05f;

        private Bathyscaphe bathyscaphe;
        private float centerPosition;
        private float offset;
        /// <summary>
        /// Starts at -1, outside the 0 to 1 range that CalculateCurrentScale returns, so the first
        /// LateUpdate always pushes a factor.
        /// </summary>
        private float previousScaleFactor = -1;

        public Bathyscaphe Bathyscaphe
        {
            get { return bathyscaphe; }
            set
            {
                // Assigning the same bathyscaphe again does nothing, so the statistics are not
                // reassigned.
                if (bathyscaphe == value)
                {
                    return;
                }
                bathyscaphe = value;
                for (int i = 0; i < statistics.Length; i++)
                {
                    statistics[i].SelectedBathyscaphe = bathyscaphe;
                }
            }
        }

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }

        public void SetPositionData(float centerPosition, float offset)
        {
            this.centerPosition = centerPosition;
            this.offset = offset;
        }

        private void LateUpdate()
        {
            UpdateScale();
        }

        private void UpdateScale()
        {
            var currentScale = CalculateCurrentScale();
            if (currentScale == previousScaleFactor)
            {
                return;
            }
            previousScaleFactor = currentScale;
            for (var i = 0; i < statistics.Length; i++)
            {
                statistics[i].ScaleFactor = currentScale;
            }
        }

        private float CalculateCurrentScale()
        {
            // An offset of zero means no falloff and avoids dividing by zero below, so the scale
            // stays at 1.
            if(offset == 0)
            {
                return 1;
            }
            var position = transform.position.x;
            var dPos = Mathf.Abs(position - centerPosition);
            if(dPos >= offset)
            {
                return 0;
            }
            // The falloff is linear. With centerPosition 0 and offset 200, an x of 50 gives 1 -
            // 50/200 = 0.75; an x of 200 or more was already clamped to 0 above.
            return 1 - dPos / offset;
        }
    }
}

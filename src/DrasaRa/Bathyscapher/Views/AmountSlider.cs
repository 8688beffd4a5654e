/*
 * Moves a Slider each frame toward currentFill, which other code writes. When the target is
 * higher, the bar eases up with Lerp. When it is lower, the bar drains in fixed steps at a fixed
 * period. SetEmptySliderMode can change the drain step and period, but any rise restores the
 * serialized defaults.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Views
{
    [RequireComponent(typeof(Slider))]
    public class AmountSlider : MonoBehaviour
    {
        /// <summary>
        /// Holds the target value; setting it is enough, because Update keeps chasing it.
        /// </summary>
        [HideInInspector]
        public float currentFill;

        [SerializeField] private float sliderFillSpeed = 3f;
        [SerializeField] private float emptySliderStep = 0.05f;
        [SerializeField] private float emptySliderPeriod = 0.125f;

        private Slider slider;

        public Slider Slider
        {
            get
            {
                return slider ?? 
                    (slider = GetComponent<Slider>());
            }
        }

        private float emptyTimer;
        private float currentEmptySliderStep, currentEmptySliderPeriod;


        void Start()
        {
            // Start applies the default drain mode, so a SetEmptySliderMode call made before Start
            // is overwritten.
            SetStandartEmptySliderMode();
        }

        void Update()
        {
            UpdateValues();
        }

        public void UpdateValues(bool forceUpdate = false)
        {
            Slider slider = Slider;

            if(slider.value == currentFill) {
                return;
            }

            // Snaps to the target when forced or within 0.001, because Lerp alone only approaches
            // the target and never reaches it.
            if(forceUpdate || Mathf.Abs(slider.value - currentFill) < 0.001f)
            {
                slider.value = currentFill;
                return;
            }

            if(currentFill > slider.value)
            {
                // With t = deltaTime * speed at 60 fps and a speed of 3, t is 0.05, so each frame
                // closes 5% of the remaining gap. Rising also resets the drain timer and the drain
                // mode.
                slider.value = Mathf.Lerp(slider.value, currentFill, Time.deltaTime * sliderFillSpeed);

                emptyTimer = 0f;
                SetStandartEmptySliderMode();
            }
            else
            {
                emptyTimer += Time.deltaTime;

                // The drain moves at most one step per period. The timer resets to zero, dropping
                // any overshoot, so the defaults of 0.05 every 0.125 s give at most 0.4 per
                // second.
                if(emptyTimer > currentEmptySliderPeriod)
                {
                    emptyTimer = 0f;
                    slider.value = Mathf.MoveTowards(slider.value, currentFill, currentEmptySliderStep);
                }
            }
        }

        /// <summary>
        /// Changes the drain only until the next time the bar rises.
        /// </summary>
        public void SetEmptySliderMode(float step, float period)
        {
            currentEmptySliderStep = step;
            currentEmptySliderPeriod = period;
        }

        private void SetStandartEmptySliderMode()
        {
            SetEmptySliderMode(emptySliderStep, emptySliderPeriod);
        }
    }
}

/*
 * Shows a UI dot for the active effect that runs out first. PrepareView picks that effect from the
 * base class's effects and calls Show or Hide. Each frame, Update sets the sliders to the effect's
 * TimeLeft and eases the dot toward the position anchor. Show sizes several graphics by the effect
 * power, capped at maxPower, and writes the multiplier text. If all of the power comes from ads
 * artifacts, Show hides the dot instead. Show and Hide fade the CanvasGroup over 0.2 s, and Hide
 * then deactivates the object.
 */
using System;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = UnityEngine.Random;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class EffectDotController : EffectBaseController
    {
        /// <summary>
        /// Each slider spans 0 to the selected effect's startTime and is filled to its TimeLeft.
        /// </summary>
        [SerializeField]
        private Slider[] sliders;
        [SerializeField]
        private GameObject root;
        [SerializeField]
        private GameObject point;
        [SerializeField]
        private GameObject smallPoint;
        [SerializeField]
        private GameObject whiteCircle;
        [SerializeField]
        private List<GameObject> glows;

        [SerializeField]
        private Text factorText;
        [SerializeField]
        private Text text;
        [SerializeField]
        private string factorTextFormat = "x{0}";

        // Measurements
        [SerializeField]
        private float minScale = 0.5f;
        [SerializeField]
        private float maxScale = 1f;
        /// <summary>
        /// Power at which every graphic reaches maxScale; larger powers are clamped to it for
        /// sizing only.
        /// </summary>
        [SerializeField]
        private float maxPower = 16f;
        
        // Measurements for different objects
        [SerializeField]
        private float minScaleWhiteCircle = 0.7f;
        [SerializeField]
        private float minScaleGlowCenterCircle = 0.7f;
        [SerializeField]
        private float minScalePoint = 0.97f;

        /// <summary>
        /// Anchor the dot follows in Update and snaps to when it is shown while inactive.
        /// </summary>
        [SerializeField]
        private Transform position;
        
        // Smooth position movement, initial speed setting 
        private float speedСhangePosition = 1.5f;
        
        // Canvas CanvasGroup for effect revelation
        private CanvasGroup canvas;
        
        /// <summary>
        /// Source of the active artifacts whose ads power Show compares with the effect power.
        /// </summary>
        private ArtifactProcessor artifactProcessor;
        
        // Current (selected) effect for UI view
        private Effect selectedEffect;
        
        [Inject]
        private void Inject(IGamingManager gamingManager)
        {
            artifactProcessor = gamingManager.State.ArtifactProcessor;
        }

        protected override void Start()
        {
            canvas = GetComponent<CanvasGroup>();
            canvas.alpha = 0;
            gameObject.SetActive(false);
            // Vector3.forward is (0,0,1), so zero x and y collapse the small point until a tween
            // grows it.
            smallPoint.transform.localScale = Vector3.forward;
            // The follow rate is picked per instance in [1, 5.1] and picked again on every Show.
            speedСhangePosition = 1f + Random.Range(0f, 4.1f);
            base.Start();
        }
        
        private void Update()
        {
            // No effect is selected before the first PrepareView or after one that finds no
            // effects, so the sliders and position are left alone.
            if (selectedEffect == null) {
                return;
            }
            
            for (var i = 0; i < sliders.Length; i++)
            {
                sliders[i].value = selectedEffect.condition.TimeLeft;
            }
            // This is a per-frame fraction of the remaining distance, so the dot slows as it
            // closes in; at speed 2 and 60 fps each frame covers about 3.3% of the gap.
            transform.position = Vector3.Lerp(transform.position, position.position, speedСhangePosition * Time.deltaTime);
        }

        /// <summary>
        /// Select the effect to display in the UI (effect with the lowest TimeLeft)
        /// </summary>
        protected override void PrepareView()
        {
            Effect newEffect = null;
            foreach (var e in effects) 
            {
                // The strict comparison keeps the first effect on ties; an empty collection leaves
                // newEffect null, which leads to Hide.
                if (newEffect == null || newEffect.condition.TimeLeft > e.condition.TimeLeft) 
                {
                    newEffect = e;
                }
            }
            
            selectedEffect = newEffect;

            if (selectedEffect != null) 
            {
                Show();
            } 
            else 
            {
                Hide();
            }
        }

        protected void Show()
        {
            var power = GetActualPower();
            var advertisingPower = 0f;
            
            foreach (var artifact in artifactProcessor.ActiveArtifacts)
            {
                if (artifact.baseData.isForAds)
                {
                    advertisingPower += artifact.baseData.power;
                }
            }

            // Example: an effect power of 2 with ads artifacts summing to 2 hides the dot, because
            // nothing beyond the ads bonus is left to show.
            if (Mathf.Approximately(power, advertisingPower))
            {
                Hide();
                return;
            }
            
            // The text uses the power before clamping, so a power of 20 reads "x20" while its
            // scale is the one for 16.
            factorText.text = string.Format(factorTextFormat, power);
            
            power = Mathf.Min(power, maxPower);
            // With the defaults and a power of 8 (ratio 0.5), root is 0.75, the white circle and
            // glows 0.85, and the point 0.985.
            var scale = Mathf.Lerp(minScale, maxScale, power / maxPower);
            var scaleWhiteCircle = minScaleWhiteCircle + (maxScale - minScaleWhiteCircle) * (power / maxPower);
            var scaleGlowCenterCircle = minScaleGlowCenterCircle + (maxScale - minScaleGlowCenterCircle) * (power / maxPower);
            var scalePoint = minScalePoint + (maxScale - minScalePoint) * (power / maxPower);

            var scaleV3 = new Vector3(scale, scale, 1);
            var scaleWhiteCircleV3 = new Vector3(scaleWhiteCircle, scaleWhiteCircle, 1);
            var scaleGlowCenterCircleV3 = new Vector3(scaleGlowCenterCircle, scaleGlowCenterCircle, 1);
            var scalePointV3 = new Vector3(scalePoint, scalePoint, 1);

            // An inactive dot is snapped to the anchor so it doesn't glide in from wherever it was
            // last hidden.
            if (!gameObject.activeSelf)
            {
                // Position is reset due to activation to the current position of the object (transform)
                transform.position = position.position;
            }
            
            gameObject.SetActive(true);

            // Cancelling tweens on gameObject also drops a pending Hide delayedCall, which would
            // otherwise deactivate the dot right after this Show.
            LeanTween.cancel(root);
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(canvas, 1f, 0.2f);
            LeanTween.scale(smallPoint, Vector3.forward, 0.2f);
            LeanTween.scale(root, scaleV3, 0.2f).setEaseInOutQuad();
            LeanTween.scale(whiteCircle, scaleWhiteCircleV3, 0.2f).setEaseInOutQuad();
            foreach (var iter in glows)
            {
                LeanTween.scale(iter, scaleGlowCenterCircleV3, 0.2f).setEaseInOutQuad();
            }
            LeanTween.scale(point, scalePointV3, 0.2f).setEaseInOutQuad();
            
            for (var i = 0; i < sliders.Length; i++)
            {
                sliders[i].minValue = 0f;
                sliders[i].maxValue = selectedEffect.condition.startTime;
            }

            speedСhangePosition = 1f + Random.Range(0f, 4.1f);
            // Called directly so the slider values and a first position step apply in this frame,
            // before the next Update.
            Update();
        }
        
        /// <summary>
        /// Fades out and collapses root over 0.2 s, then deactivates; selectedEffect is left as it
        /// is.
        /// </summary>
        protected void Hide()
        {
            LeanTween.cancel(gameObject);
            LeanTween.alphaCanvas(canvas, 0f, 0.2f);
            LeanTween.scale(root, Vector3.forward, 0.2f);
            LeanTween.delayedCall(gameObject, 0.2f, () => 
            {
                gameObject.SetActive(false);
            });
        }
    }
}

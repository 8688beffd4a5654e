/*
 * Plays a short AnalogGlitch pulse: the strength eases up over increaseTime, holds for delay,
 * eases back to zero over decreaseTime, and then the glitch component is disabled. A pulse starts
 * whenever SetNewEffect is invoked and whenever the artifact processor reports that ads artifacts
 * changed. The ads path first waits adsArtifactDelay and peaks at twice maxGlitch. Before each
 * pulse, any running pulse coroutine is stopped and the glitch is reset to zero.
 */
using System.Collections;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Views.FX;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    public class BoostGlitchEffects : EffectBaseController
    {
        [SerializeField]
        private AnalogGlitch analogGlitch;
        [SerializeField]
        private float increaseTime = 0.1f;
        [SerializeField]
        private float decreaseTime = 0.5f;
        [SerializeField]
        private float delay = 0.15f;
        [SerializeField]
        private float maxGlitch = 1f;
        /// <summary>
        /// Wait in seconds before an ads-triggered pulse; pulses from SetNewEffect skip it.
        /// </summary>
        [SerializeField]
        private float adsArtifactDelay = 1f;
        
        /// <summary>
        /// Handle of the pulse in progress, kept so StopAnimation can halt it before a new one
        /// starts.
        /// </summary>
        private Coroutine coroutine;

        private ArtifactProcessor artifactProcessor;

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            artifactProcessor = gaming.State.ArtifactProcessor;
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            // artifactProcessor must already be injected here or this line throws; AddTo ends the
            // subscription when this component is destroyed.
            artifactProcessor.OnAdsArtifactsUpdated.Subscribe(_ => OnAdsArtifactsUpdated()).AddTo(this);
        }
        
        protected override EffectModule GetModule(EffectProcessor processor)
        {
            return processor.BathyscapheEffects;
        }

        protected override bool IsValidEffect(Effect effect)
        {
            return effect != null &&
                   effect.ShowWithShader &&
                   effect is BathyscapheSpeedEffect;
        }

        protected override void SetNewEffect(float pwr)
        {
            // Unity's overloaded null check is true once the object is destroyed, so no coroutine
            // is started on a dead object.
            if (gameObject == null)
            {
                return;
            }
            
            StopAnimation();
            // Tweens from an earlier pulse target this gameObject; cancelling them keeps them from
            // writing glitch values over the new pulse.
            LeanTween.cancel(gameObject);

            coroutine = StartCoroutine(StartAnimation());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            StopAnimation();
            LeanTween.cancel(gameObject);
        }

        private IEnumerator StartAnimation(bool withAdsDelay = false)
        {
            if (withAdsDelay)
            {
                yield return new WaitForSeconds(adsArtifactDelay);
            }
            
            analogGlitch.enabled = true;
            
            // With the defaults a normal pulse peaks at 1 and lasts 0.1 + 0.15 + 0.5 = 0.75 s; an
            // ads pulse starts after 1 s and peaks at 2.
            LeanTween.value(gameObject, UpdateGlitch, 0, maxGlitch * (withAdsDelay ? 2 : 1), increaseTime).setEaseOutCubic();
            yield return new WaitForSeconds(increaseTime);
            
            yield return new WaitForSeconds(delay);
            
            LeanTween.value(gameObject, UpdateGlitch, maxGlitch * (withAdsDelay ? 2 : 1), 0f, decreaseTime).setEaseOutCirc();
            yield return new WaitForSeconds(decreaseTime);
            
            analogGlitch.enabled = false;
        }

        private void UpdateGlitch(float value)
        {
            // Colour drift is one fifth of the strength and jitter equals it, so a peak of 1 gives
            // drift 0.2 and jitter 1.
            analogGlitch.colorDrift = value * 0.2f;
            analogGlitch.scanLineJitter = value * 1f;
        }
        
        private void StopAnimation()
        {
            // Zeroing before disabling means a later enable starts from a still picture, not from
            // the last tween value.
            UpdateGlitch(0f);
            analogGlitch.enabled = false;
            
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }

        protected override void PrepareView()
        {
            
        }
        
        private void OnAdsArtifactsUpdated()
        {
            StopAnimation();
            coroutine = StartCoroutine(StartAnimation(true));
        }
    }
}

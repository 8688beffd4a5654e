/*
 * Draws a storm over the ocean with a darkening overlay and lightning flashes, following the storm
 * state of the current journey. A storm already active at Awake starts at once at minimum
 * darkness. A storm that begins later fades the overlay in over five seconds, and after that two
 * self-rescheduling loops run: one drifts the overlay and changes its alpha, and the other plays
 * flash sequences. Both loops check animationEnabled before each pass, so clearing that flag ends
 * them. When the storm ends, the tweens are cancelled and the overlay fades out over five seconds
 * before both images are hidden.
 */
#region Usings

using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storm;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;
using Random = UnityEngine.Random;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    public class StormEffectInOcean : MonoBehaviour
    {
        [SerializeField]
        private Image dark;

        [SerializeField]
        private Image lightning;

        /// <summary>
        /// Range that the overlay alpha wanders within while the storm lasts.
        /// </summary>
        [SerializeField]
        private float minDarkAlpha = 0.6f;

        [SerializeField]
        private float maxDarkAlpha = 1f;

        [SerializeField]
        private float lightningTime = 0.2f;

        [SerializeField]
        private float lightningAlpha = 0.5f;

        /// <summary>
        /// Range of pauses between flash groups; the fast pair below is the pause between flashes
        /// inside one group.
        /// </summary>
        [SerializeField]
        private float lightningBetweenTimeMin = 0.2f;

        [SerializeField]
        private float lightningBetweenTimeMax = 5f;

        /// <summary>
        /// Most extra flashes that may follow the first flash in one group.
        /// </summary>
        [SerializeField]
        private int fastLightningMax = 3;

        [SerializeField]
        private float fastLightningBetweenTimeMin;

        [SerializeField]
        private float fastLightningBetweenTimeMax = 0.3f;

        private StormProcessor stormProcessor;

        /// <summary>
        /// Guard against starting twice; the loops and StopDarkAnimation also read it.
        /// </summary>
        private bool animationEnabled = false;

        /// <summary>
        /// uniqueId of the current dark-alpha tween, or -1 when there is none; it is cancelled
        /// separately from the gameObject-wide cancel.
        /// </summary>
        private int darkAlphaLeanTweenId = -1;

        [Inject]
        private void Inject(IGamingManager gamingManager)
        {
            stormProcessor = gamingManager.State.Journey.StormProcessor;
        }
        
        private void Awake()
        {
            stormProcessor.OnStormChange.Subscribe(_ =>
            {
                OnStormShange();
            }).AddTo(this);

            // A storm already running when the scene loads skips the fade-in.
            if (stormProcessor.StormIsActive)
            {
                StartAnimation(true);
            }
        }

        private void OnDestroy()
        {
            // Clearing the flag makes any loop callback that still fires return at once.
            LeanTween.cancel(gameObject);

            animationEnabled = false;

            if (darkAlphaLeanTweenId != -1)
            {
                LeanTween.cancel(darkAlphaLeanTweenId);
                darkAlphaLeanTweenId = -1;
            }
        }

        private void OnStormShange()
        {
            if (stormProcessor.StormIsActive)
            {
                StartAnimation();
            }
            else
            {
                StopAnimation();
            }
        }

        private void StartAnimation(bool fast = false)
        {
            if (animationEnabled)
                return;

            animationEnabled = true;

            // The lightning image starts fully transparent and is only seen through the alpha
            // tweens.
            lightning.gameObject.SetActive(true);
            lightning.color = new Color(1, 1, 1, 0);

            dark.gameObject.SetActive(true);

            if (fast)
            {
                dark.color = new Color(1, 1, 1, minDarkAlpha);
                
                LoopDarkAnimation();
                LoopLightningAnimation();
            }
            else
            {
                dark.gameObject.SetActive(true);
                dark.color = new Color(1, 1, 1, 0); 
                // Fades the overlay from 0 to minDarkAlpha over 5 seconds; the loops start only
                // after the fade, so a stop during the fade cancels it through
                // LeanTween.cancel(gameObject) and the loops never start.
                LeanTween.value(gameObject, UpdateDarkColor, dark.color, new Color(1, 1, 1, minDarkAlpha), 5).setOnComplete(() =>
                {
                    LoopDarkAnimation();
                    LoopLightningAnimation();
                });
            }

        }

        private void StopAnimation()
        {
            LeanTween.cancel(gameObject);

            if (darkAlphaLeanTweenId != -1)
            {
                LeanTween.cancel(darkAlphaLeanTweenId);
                darkAlphaLeanTweenId =  -1;
            }

            // Must run before animationEnabled is cleared, because StopDarkAnimation does nothing
            // when the flag is false.
            StopDarkAnimation();

            animationEnabled = false;
        }

        private void LoopDarkAnimation()
        {
            if(!animationEnabled)
                return;
            
            // One pass lasts 5 to 20 seconds: the overlay drifts to a random local x in -100..100
            // and tweens toward a random alpha in [minDarkAlpha, maxDarkAlpha] over the same time,
            // then the pass schedules itself again.
            var randomLongTime = Random.Range(5f, 20f);
            
            LeanTween.moveLocalX(dark.gameObject, Random.Range(-100f, 100f), randomLongTime);

            var randomAlpha = Random.Range(minDarkAlpha, maxDarkAlpha);

            darkAlphaLeanTweenId = LeanTween.value(gameObject, UpdateDarkColor, dark.color, new Color(1, 1, 1, randomAlpha), randomLongTime).uniqueId;
            // The next pass is a delayed call on this gameObject, so LeanTween.cancel(gameObject)
            // in StopAnimation or OnDestroy breaks the chain.
            LeanTween.delayedCall(gameObject, randomLongTime, LoopDarkAnimation);
        }

        private void LoopLightningAnimation()
        {
            if(!animationEnabled)
                return;

            // One group: a flash up to lightningAlpha and back to 0 over lightningTime, optional
            // extra flashes with short pauses, then a long pause, and finally a call back into
            // this method to queue the next group.
            var sequence = LeanTween.sequence(true);
            sequence.append(LeanTween.alphaGraphic(lightning, lightningAlpha, lightningTime / 2f));
            sequence.append(LeanTween.alphaGraphic(lightning, 0, lightningTime / 2f));
            // The bound is drawn again in 0..fastLightningMax each time the loop condition is
            // checked, so the number of extra flashes varies from group to group.
            for(var i = 0; i < Random.Range(0, fastLightningMax + 1); i += 1)
            {
                sequence.append(UnityEngine.Random.Range(fastLightningBetweenTimeMin, fastLightningBetweenTimeMax));
                
                sequence.append(LeanTween.alphaGraphic(lightning, lightningAlpha, lightningTime / 2f));
                sequence.append(LeanTween.alphaGraphic(lightning, 0, lightningTime / 2f));
            }
            sequence.append(UnityEngine.Random.Range(lightningBetweenTimeMin, lightningBetweenTimeMax));
            sequence.append(gameObject, LoopLightningAnimation);
        }

        private void StopDarkAnimation()
        {
            if (!animationEnabled)
            {
                return;
            }

            var sequence = LeanTween.sequence(true);
            // Fades the overlay from its current color to transparent over 5 seconds, then hides
            // both images.
            sequence.append(LeanTween.value(gameObject, UpdateDarkColor, dark.color, new Color(1, 1, 1, 0), 5));
            sequence.append(() =>
            {
                // By the time the fade ends, the component or its images may already be destroyed;
                // Unity's overloaded null check catches that.
                if (this == null || gameObject == null || dark == null)
                {
                    return;
                }
                
                dark.gameObject.SetActive(false);

                lightning.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Callback for the value tweens, which pass the tweened color into the overlay.
        /// </summary>
        private void UpdateDarkColor(Color color)
        {
            dark.color = color;
        }
    }
}

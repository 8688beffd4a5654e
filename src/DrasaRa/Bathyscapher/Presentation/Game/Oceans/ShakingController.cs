/*
 * Plays a bubble particle burst with sound at a random point on screen each time the device is
 * shaken, and once whenever the component is enabled. Each frame Update low-pass filters the
 * accelerometer, and the difference between the raw and the filtered reading is treated as a
 * shake. A shake only triggers when at least timeBetween seconds have passed since the last burst,
 * because StartParticle resets the shared timer.
 */
#region Usings

using System;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using DrasaRa.Common;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    public class ShakingController : MonoBehaviour
    {

        /// <summary>
        /// Seconds since the last burst; StartParticle sets it to zero and Update adds to it.
        /// </summary>
        private float time;

        /// <summary>
        /// Margins applied to the screen-corner bounds when picking a random burst position.
        /// </summary>
        [SerializeField]
        private float topOffset = 100f;
        [SerializeField]
        private float bottomOffset = 100f;
        [SerializeField]
        private float leftOffset = 100f;
        [SerializeField]
        private float rightOffset = 100f;

        private float lowPassFilterFactor;

        [SerializeField]
        private float timeBetween = 0.5f;
        [SerializeField]
        private ParticleSystem particle;

        Vector3 acceleration;
        Vector3 lowPassValue = Vector3.zero;
        Vector3 deltaAcceleration;

        /// <summary>
        /// With these values the filter factor is (1/60)/1 ≈ 0.0167, so the filtered value moves
        /// about 1.7% toward the raw reading each frame and follows slow tilt but not sudden jolts.
        /// </summary>
        float accelerometerUpdateInterval = 1.0f / 60.0f;
        float lowPassKernelWidthInSeconds = 1.0f;
        /// <summary>
        /// Compared with the squared magnitude of the delta, so a delta of length 1 or more counts
        /// as a shake.
        /// </summary>
        float shakeDetectionThreshold = 1.0f;
    
        private IScreenData screenData;
    
        private SoundManager soundManager;
    
        [Inject]
        private void Inject(IScreenData screenData, SoundManager soundManager)
        {
            this.soundManager = soundManager;
            this.screenData = screenData;
        }

        void Start ()
        {
            // Seeds the filter with the current reading so the first frames do not show a large
            // delta and give a false shake.
            lowPassValue = Input.acceleration;
        }

        private void OnEnable()
        {
            StartParticle();
        }

        void Update()
        {
            lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;
            acceleration = Input.acceleration;
            lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);

            deltaAcceleration = acceleration - lowPassValue;
        
            time += Time.deltaTime;
            // For example, a delta of (0.8, 0.7, 0) has a squared magnitude of 1.13, which is at
            // least 1; it triggers only if more than 0.5 seconds have passed.
            if (deltaAcceleration.sqrMagnitude >= shakeDetectionThreshold && timeBetween < time)
            {
                StartParticle();
            }
        }

        private void StartParticle()
        {
            time = 0;
            // The burst point is drawn at random from ranges built from the top-right and
            // bottom-left screen positions, scaled by ScreenScale and shifted by the offsets; the
            // z of the particle is kept.
            var startPosition = PositioningUtils.GetTopRightPosition(screenData.ScreenScale);
            var endPosition = PositioningUtils.GetBottomLeftPosition(screenData.ScreenScale);
            var x = UnityEngine.Random.Range(startPosition.x - leftOffset, endPosition.x + rightOffset);
            var y = UnityEngine.Random.Range(startPosition.y - topOffset, endPosition.y + bottomOffset);
            particle.transform.position = new Vector3(x, y, particle.transform.position.z);
            particle.Play();
            soundManager.Play(TypesOfSound.Bubbles, -1);
        }
    }
}

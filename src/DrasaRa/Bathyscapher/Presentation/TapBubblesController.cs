/*
 * Plays a bubble particle burst and a sound where the player taps, and ignores taps while the
 * paywall is on. Particle systems from the list are used in turn, so quick taps can overlap. When
 * the cycle wraps around, a system that is still playing is cleared and reused.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using DrasaRa.Common.CameraUtils;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;


namespace DrasaRa.Bathyscapher.Presentation
{
    public class TapBubblesController : MonoBehaviour
    {
        [SerializeField]
        List<ParticleSystem> particles;
        /// <summary>
        /// Index of the next particle system to use, kept in the range [0, particles.Count).
        /// </summary>
        int currentPartical;
        IScreenData screenData;
        SoundManager soundManager;
        PaywallManager paywallManager;

        [Inject]
        void Inject(IScreenData screenData, SoundManager soundManager, IGamingManager gamingManager)
        {
            this.screenData = screenData;
            this.soundManager = soundManager;
            paywallManager = gamingManager.State.PaywallManager;
        }

        void Update()
        {
            if (!Input.GetMouseButtonDown(0))
            {
                return;
            }

            if (paywallManager.CurrentPaywall.IsEnabled)
            {
                return;
            }
            
            if (particles[currentPartical].isPlaying)
            {
                // A system that is still playing is cleared so its old bubbles do not jump to the
                // new position.
                particles[currentPartical].Clear();
            }
            // Screen pixels are divided by ScreenScale, and the system keeps its own z depth.
            var position = (Vector3)Input.mousePosition / screenData.ScreenScale;
            particles[currentPartical].transform.position = new Vector3(position.x, position.y,
                particles[currentPartical].transform.position.z);
            particles[currentPartical].Play();
            soundManager.Play(TypesOfSound.Bubbles);
            currentPartical++;
            // With three systems, successive taps use the indices 0, 1, 2, 0 and so on.
            currentPartical %= particles.Count;
        }

        
    }
}

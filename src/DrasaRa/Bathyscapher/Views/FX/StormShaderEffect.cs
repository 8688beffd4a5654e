/*
 * Darkens the camera image during a storm by blitting it through a material whose _HSVAAdjust
 * vector is tweened between zero and the configured HSVAAdjust. The component's enabled flag marks
 * whether the storm effect is on, and Unity only calls OnRenderImage on an enabled component.
 * OnStormChange starts or ends the effect with a fade, unless a paywall is showing.
 * OnPaywallChange zeroes the effect while a paywall shows during a storm, then restores full
 * strength without a fade when it hides. Zenject supplies the storm processor and paywall manager
 * from the gaming manager's state.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Storm;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Views.FX
{
    [RequireComponent(typeof (Camera))]
    public class StormShaderEffect : MonoBehaviour
    {
        [SerializeField] private Material _material;
        /// <summary>
        /// Holds the full-strength adjustment; UpdateShader scales it by a factor from 0 to 1.
        /// </summary>
        [SerializeField] private Vector4 HSVAAdjust;
        /// <summary>
        /// Sets how long, in seconds, the LeanTween fades in and out last.
        /// </summary>
        [SerializeField] private float blackoutTime;

        private StormProcessor stormProcessor;
        private PaywallManager paywallManager;

        [Inject]
        void Inject(IGamingManager gamingManager)
        {
            stormProcessor = gamingManager.State.Journey.StormProcessor;
            paywallManager = gamingManager.State.PaywallManager;
        }

        private void Awake()
        {

        }

        /// <summary>
        /// Cancels tweens tied to this GameObject so their callbacks do not run after it is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }

        /// <summary>
        /// The enabled checks make repeated notifications for the same storm state do nothing. When
        /// a storm starts, the effect resets to zero before the fade-in; when it ends, the
        /// component is disabled before the fade-out tween.
        /// </summary>
        private void OnStormChange()
        {
            if (paywallManager.CurrentPaywall.IsEnabled)
            {
                return;
            }

            if (stormProcessor.StormIsActive)
            {
                if(enabled)
                {
                    return;
                }

                _material.SetVector("_HSVAAdjust", Vector4.zero);

                LeanTween.value(gameObject, UpdateShader, 0f, 1f, blackoutTime);

                enabled = true;
            }
            else
            {
                if(!enabled)
                {
                    return;
                }

                enabled = false;

                LeanTween.value(gameObject, UpdateShader, 1f, 0f, blackoutTime);
            }
        }

        /// <summary>
        /// Does nothing outside a storm. Cancelling first stops a running fade from overwriting the
        /// value set here.
        /// </summary>
        private void OnPaywallChange()
        {
            if (!stormProcessor.StormIsActive)
            {
                return;
            }

            if (paywallManager.CurrentPaywall.IsEnabled)
            {
                LeanTween.cancel(gameObject);
                _material.SetVector("_HSVAAdjust", Vector4.zero);
            }
            else
            {
                LeanTween.cancel(gameObject);
                UpdateShader(1f);

                enabled = true;
            }
        }

        /// <summary>
        /// A value of 0.5 gives half of HSVAAdjust; the tweens pass values from 0 to 1.
        /// </summary>
        private void UpdateShader(float value)
        {
            _material.SetVector("_HSVAAdjust", HSVAAdjust * value);
        }

        /// <summary>
        /// Copies the camera's rendered image to the output through the material, applying the
        /// current adjustment.
        /// </summary>
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, _material);
        }
    }
}

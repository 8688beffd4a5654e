/*
 * At Awake, copies ScalePreferences.MatchWidthOrHeight into a CanvasScaler, an OrthographicScaler,
 * or both, if either is on the same GameObject, then removes this component. If ScalePreferences
 * has not run its Awake yet, the value read is the static default of 0.
 */
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Common.Scaling
{
    public class ScaleSetup : MonoBehaviour
    {
        private void Awake()
        {
            SetScale(GetComponent<CanvasScaler>());
            SetScale(GetComponent<OrthographicScaler>());

            // Destroying only this component leaves the scalers with the value they were given,
            // and keeps this setup from running again.
            Destroy(this);
        }

        private void SetScale(CanvasScaler scaler)
        {
            if(scaler != null) {
                scaler.matchWidthOrHeight = ScalePreferences.MatchWidthOrHeight;
            }
        }

        private void SetScale(OrthographicScaler scaler)
        {
            if(scaler != null) {
                scaler.matchWidthOrHeight = ScalePreferences.MatchWidthOrHeight;
            }
        }
    }
}

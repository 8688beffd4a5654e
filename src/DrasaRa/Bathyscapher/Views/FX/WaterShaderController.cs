/*
 * Drives a camera image effect: each frame it passes the elapsed time to the material's _OffsTime,
 * and it sets _YLimit whenever UpdateShader is called. OnRenderImage then blits the image through
 * that material.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Views.FX
{
    [RequireComponent(typeof (Camera))]
    public class WaterShaderController : MonoBehaviour
    {
        [SerializeField] private Material _material;

        /// <summary>
        /// Counts seconds since the component started updating, and is never reset here.
        /// </summary>
        private float time;

        private void Update()
        {
            time += Time.deltaTime;
            _material.SetFloat("_OffsTime", time);
        }

        public void UpdateShader(float _YLimit)
        {
            _material.SetFloat("_YLimit", _YLimit);
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            Graphics.Blit(source, destination, _material);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    /// <summary>
    /// Small fish drifting in the background: particles whose textures come from the ocean bundle.
    /// It emits only while the current ocean has given it at least one texture.
    /// </summary>
    public class FishParticleSystem : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem particles;

        private readonly List<Texture> textures = new List<Texture>();

        private ParticleSystem Particles => particles ?? (particles = GetComponentInChildren<ParticleSystem>());

        public IReadOnlyList<Texture> Textures => textures;

        public void AddTexture(Texture texture)
        {
            if (texture != null)
            {
                textures.Add(texture);
            }
        }

        public void Setup()
        {
            if (textures.Count == 0 || Particles == null)
            {
                return;
            }

            Particles.Play();
        }

        public void Reset()
        {
            // Textures belong to the unloaded ocean, so they go with it.
            textures.Clear();

            if (Particles != null)
            {
                Particles.Stop();
                Particles.Clear();
            }
        }
    }
}

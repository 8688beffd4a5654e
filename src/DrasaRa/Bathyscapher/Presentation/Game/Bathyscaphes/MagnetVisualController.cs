/*
 * Plays a particle system while the installed bathyscaphe's magnet is on and stops it when the
 * magnet is off. Awake stops the particles, subscribes to installations and applies the current
 * bathyscaphe at once. Each installation ends the previous magnet subscription. A null bathyscaphe
 * only drops that subscription and leaves the particles as they were.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class MagnetVisualController : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem particle;
        
        private IGamingManager gaming;

        private IDisposable moduleSub;

        private IDisposable bathyscapheSub;
        
        [Inject]
        private void Inject(IGamingManager gaming)
        {
            this.gaming = gaming;
        }
        
        private void Awake()
        {
            // Stops the particles before any magnet state arrives, so they don't play by default.
            StopAnimation();
            
            moduleSub = gaming.State.BathyscapheModule.OnBathyscapheInstalled.Subscribe(BathyscapheInstalled);
            
            BathyscapheInstalled(gaming.State.BathyscapheModule.Bathyscaphe);
        }

        private void OnDestroy()
        {
            moduleSub.SafeUnsubscribe();
            bathyscapheSub.SafeUnsubscribe();
        }
        
        private void BathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            // Ends the previous bathyscaphe's magnet feed before a new one is attached.
            bathyscapheSub.SafeUnsubscribe();
            
            if (bathyscaphe == null)
            {
                return;
            }

            bathyscapheSub = bathyscaphe.MagnetEnabled.Subscribe(MagnetStateChanged);
        }

        private void MagnetStateChanged(bool state)
        {
            if (state)
            {
                StartAnimation();
            }
            else
            {
                StopAnimation();
            }
        }

        public void StartAnimation()
        {
            // Passing true also plays or stops the particle system's child systems.
            particle.Play(true);
        }

        public void StopAnimation()
        {
            particle.Stop(true);
        }
    }
}

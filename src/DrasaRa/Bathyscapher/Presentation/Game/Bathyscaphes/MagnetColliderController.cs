/*
 * Keeps a 2D box collider enabled only while the installed bathyscaphe's magnet is on. Awake
 * subscribes to installations and applies the current bathyscaphe at once, and each installation
 * drops the previous magnet subscription. With no bathyscaphe the collider is disabled. Start
 * sizes the collider from screenData.ScreenSize.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using UnityEngine;
using DrasaRa.Common.CameraUtils;
using Zenject;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class MagnetColliderController : MonoBehaviour
    {
        public BoxCollider2D collider;

        private IScreenData screenData;

        private IGamingManager gaming;

        private IDisposable moduleSub;

        private IDisposable bathyscapheSub;
        
        [Inject]
        private void Inject(IGamingManager gaming, IScreenData screenData)
        {
            this.gaming = gaming;
            this.screenData = screenData;
        }

        private void Awake()
        {
            moduleSub = gaming.State.BathyscapheModule.OnBathyscapheInstalled.Subscribe(BathyscapheInstalled);
            
            BathyscapheInstalled(gaming.State.BathyscapheModule.Bathyscaphe);
        }

        private void Start()
        {
            Vector2 size = screenData.ScreenSize;
            // Example: a 1080×1920 screen gives size 540×1920 and offset 270×960, so the box spans
            // local x 0 to 540 and y 0 to 1920.
            size.x /= 2f;
            collider.size = size;
            collider.offset = size / 2f;
        }

        private void OnDestroy()
        {
            moduleSub.SafeUnsubscribe();
            bathyscapheSub.SafeUnsubscribe();
        }
        
        private void BathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            // Drops the old bathyscaphe's magnet feed so a replaced bathyscaphe can no longer
            // toggle the collider.
            bathyscapheSub.SafeUnsubscribe();
            
            if (bathyscaphe == null)
            {
                collider.enabled = false;
                return;
            }

            bathyscapheSub = bathyscaphe.MagnetEnabled.Subscribe(MagnetStateChanged);
        }

        private void MagnetStateChanged(bool enabled)
        {
            collider.enabled = enabled;
        }
    }
}

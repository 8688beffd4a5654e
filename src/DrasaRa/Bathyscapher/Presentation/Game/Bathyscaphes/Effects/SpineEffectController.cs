/*
 * Sets the time scale of every Spine animation track to the effect power minus the ads-artifact
 * power, so animations run faster with stronger effects. If the SkeletonGraphic or its animation
 * state is not ready, the component enables itself so that Update retries each frame. Once the
 * scale is applied, it disables itself and polling stops.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using Spine;
using Spine.Unity;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes.Effects
{
    [RequireComponent(typeof(SkeletonGraphic))]
    public abstract class SpineEffectController : EffectBaseController
    {
        private SkeletonGraphic skGraphic;

        private SkeletonGraphic SkGraphic => skGraphic ?? (skGraphic = GetComponent<SkeletonGraphic>());

        protected override void PrepareView()
        {
            if (SkGraphic == null || SkGraphic.AnimationState == null)
            {
                enabled = true;
                return;
            }

            enabled = false;
            // Example: a power of 3 with 1 from ads artifacts gives a time scale of 2; if the two
            // are equal the tracks freeze.
            var power = GetPower() - GetAdvertisingPower();

            foreach (var track in SkGraphic.AnimationState.Tracks)
            {
                if (track == null)
                {
                    continue;
                }

                track.TimeScale = power;
            }
        }

        private void Update()
        {
            PrepareView();
        }
    }
}

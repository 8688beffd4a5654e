/*
 * Sets the playback speed of a Spine detail animation from the effect power and from whether the
 * bathyscaphe is diving. The speed is recomputed on each dive, each surfacing and each power
 * update, and the result is applied to every animation track.
 */
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using UniRx;
using UnityEngine;
using Zenject;
using Spine.Unity;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes 
{
    [RequireComponent(typeof(SkeletonGraphic))]
    public class DetailSpeedController : MonoBehaviour 
    {
        [SerializeField] EffectBaseController effectBaseController;
        [SerializeField] private float minSpeed = 1;
        [SerializeField] private float maxSpeed = 16;
        [SerializeField] private float speedWhenBathyscapheAtBottom = 8;

        /// <summary>
        /// True between a dive event and the next surfacing event.
        /// </summary>
        private bool pointDown;
        private SkeletonGraphic skGraphic;
        private SkeletonGraphic SkGraphic => skGraphic ?? (skGraphic = GetComponent<SkeletonGraphic>());
        private BathyscapheControlHandler controlHandler;

        private CompositeDisposable disposable = new CompositeDisposable();

        [Inject]
        private void Init(BathyscapheControlHandler controlHandler)
        {
            this.controlHandler = controlHandler;
        }

        private void Start()
        {
            controlHandler.OnDiving.Subscribe(_ =>
            {
                MoveDown();
            }).AddTo(disposable);
            
            controlHandler.OnSurfacing.Subscribe(_ =>
            {
                MoveUp();
            }).AddTo(disposable);
            
            effectBaseController.OnUpdatePwr.Subscribe(OnUpdatePwr).AddTo(disposable);
        }

        private void MoveDown()
        {
            pointDown = true;
            ApplySpeed();
        }

        private void MoveUp()
        {
            pointDown = false;
            ApplySpeed();
        }
        
        private void OnUpdatePwr(float pwr)
        {
            ApplySpeed();
        }

        private void ApplySpeed()
        {
            // Nothing to update until the skeleton has an animation state.
            if (SkGraphic == null || SkGraphic.AnimationState == null)
            {
                return;
            }
            
            var factor = effectBaseController.GetFactorPower();
            // Linear scale between minSpeed and maxSpeed. A factor of 0.25 gives 1 + 0.25 × 15 =
            // 4.75, and while diving the floor of 8 raises this to 8.
            var skeletonSpeed = minSpeed + factor * (maxSpeed - minSpeed);
            var speed = pointDown ? Mathf.Max(skeletonSpeed, speedWhenBathyscapheAtBottom) : skeletonSpeed;
            
            foreach (var track in SkGraphic.AnimationState.Tracks)
            {
                // Tracks can hold null entries, and those are skipped.
                if (track == null)
                {
                    continue;
                }
                
                track.TimeScale = speed;
            }
        }
    }
}

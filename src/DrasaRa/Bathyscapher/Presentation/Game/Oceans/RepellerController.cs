/*
 * Shows the repeller on the ocean scene while the repeller model reports it as enabled, and
 * animates collection on it. After injection, Awake subscribes to the processor's enabled and
 * disabled streams, and each change goes through Check. Check turns the object, the collector and
 * the particle systems on or off together. Boxes and bubbles passed to CollectBox or CollectBubble
 * fly into centerTransform while spinning, the Spine skeleton plays a booster reaction, and
 * afterwards the repeller screen opens. Tapping the object opens the same screen when nothing else
 * covers the scene.
 */
#region Usings

using DrasaRa.Common;
using TorroLor;
using Spine.Unity;
using System;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Repeller;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UnityEngine;
using Zenject;
using UniRx;
using TorroLor.Clans;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Clans;
using UnityEngine.UI;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    /// <summary>
    /// A MonoBehaviour that depends on Zenject injection finishing before Awake, because Awake
    /// reads repellerProcessor.
    /// </summary>
    public class RepellerController : MonoBehaviour
    {
        /// <summary>
        /// Spine animation names played on track 0; they must match animations in the skeleton
        /// data.
        /// </summary>
        [SerializeField]
        private string idleAnim = "idle";

        [SerializeField]
        private string collectResourceAnim = "mineral";

        [SerializeField]
        private string collectBoosterAnim = "booster";

        [SerializeField]
        private GameObject collector = null;

        /// <summary>
        /// The point that collected items fly to, also exposed as Transform for other code.
        /// </summary>
        [SerializeField]
        private Transform centerTransform = null;

        [SerializeField]
        private SkeletonGraphic skeleton = null;
        
        [SerializeField]
        private Text time = null;
        
        [SerializeField]
        private List<ParticleSystem> particalSystems = null;
        
        private GlobalDiscreteTimer globalDiscreteTimer;

        private DrasaRa.Bathyscapher.Model.Repeller.RepellerProcessor repellerProcessor;
        
        private ScreenSystem screenSystem;

        private IGamingManager gaming;

        private ClanCore clanCore;
        
        /// <summary>
        /// Seconds shared by the move and the spin tweens in CollectBox and CollectBubble, so both
        /// end together.
        /// </summary>
        private float animationTime = 0.2f;

        /// <summary>
        /// Two full turns, applied over animationTime.
        /// </summary>
        private float rotateAnimationAngle = 720f;
        
        public Transform Transform => centerTransform;

        [Inject]
        private void Inject(IGamingManager gaming, GlobalDiscreteTimer globalDiscreteTimer, ScreenSystem screenSystem)
        {
            // Takes the processor from the gaming state at injection time, so later replacement of
            // State.RepellerProcessor is not followed.
            repellerProcessor = gaming.State.RepellerProcessor;
            this.globalDiscreteTimer = globalDiscreteTimer;
            this.screenSystem = screenSystem;
            this.gaming = gaming;
        }
        
        private void Awake()
        {
            // The clans core is read here and not injected, because the feature comes from the
            // BBGC feature registry.
            clanCore = BBGC.Features.GetFeature<ClansFeature>().Core;
            
            // Both subscriptions are tied to this component's lifetime with AddTo, so they end
            // when it is destroyed.
            repellerProcessor.OnRepellerEnabled.Subscribe(_ =>
            {
                OnRepellerEnabled();
            }).AddTo(this);
            
            repellerProcessor.OnRepellerDisabled.Subscribe(_ =>
            {
                OnRepellerDisabled();
            }).AddTo(this);
            
            // Applies the current state once at startup, because the streams only report later
            // changes.
            Check();
        }
        
        private void OnDestroy()
        {
            // Cancels tweens owned by this object, including the delayed ShowRepeller calls queued
            // by the collect methods.
            LeanTween.cancel(gameObject);
        }

        private void OnMouseDown()
        {
            // Opening the repeller screen is blocked while any screen, the teleport or the clans
            // UI is shown, so taps pass through without stacking screens.
            if (screenSystem.IsHasAnyScreen || gaming.TeleportIsShow || clanCore.IsClansShowed)
            { 
                return;
            }

            screenSystem.ShowRepeller();
        }

        public void CollectResource()
        {
            skeleton.AnimationState.SetAnimation(0, collectResourceAnim, false);
            // Queues the looping idle animation after the one-shot collect animation, with a 0.2
            // second delay, so the skeleton returns to idle by itself.
            skeleton.AnimationState.AddAnimation(0, idleAnim, true, 0.2f);
        }
        
        public void CollectBox(BoxBehaviour box)
        {
            // Swimming is paused so its LateUpdate movement does not fight the move tween; it is
            // turned back on when the spin finishes.
            box.SwimingBehaviour.enabled = false;
            LeanTween.move(box.gameObject, centerTransform.position, animationTime)
                .setOnComplete(_ =>
                {
                    box.ReturnItem();
                    skeleton.AnimationState.SetAnimation(0, collectBoosterAnim, false);
                    skeleton.AnimationState.AddAnimation(0, idleAnim, true, 0.5f);
                });
            LeanTween.rotateAroundLocal(box.gameObject, Vector3.forward,
                    Mathf.Sign(UnityEngine.Random.Range(1, 2) - 0.5f) * rotateAnimationAngle, animationTime)
                .setOnComplete(_ =>
                {
                    box.SwimingBehaviour.enabled = true;
                    LeanTween.delayedCall(gameObject, 0.2f, screenSystem.ShowRepeller);
                });
        }
        
        /// <summary>
        /// Same sequence as CollectBox, for bubbles.
        /// </summary>
        public void CollectBubble(BubbleBehaviour bubble)
        {
            bubble.SwimingBehaviour.enabled = false;
            LeanTween.move(bubble.gameObject, centerTransform.position, animationTime)
                .setOnComplete(_ =>
                {
                    bubble.ReturnItem();
                    skeleton.AnimationState.SetAnimation(0, collectBoosterAnim, false);
                    skeleton.AnimationState.AddAnimation(0, idleAnim, true, 0.5f);
                });
            LeanTween.rotateAroundLocal(bubble.gameObject, Vector3.forward,
                    Mathf.Sign(UnityEngine.Random.Range(1, 2) - 0.5f) * rotateAnimationAngle, animationTime)
                .setOnComplete(_ =>
                {
                    bubble.SwimingBehaviour.enabled = true;
                    LeanTween.delayedCall(gameObject, 0.2f, screenSystem.ShowRepeller);
                });
        }

        private void OnRepellerEnabled()
        {
            Check();
            
            // Enabling the repeller also opens its screen right away, with none of the checks that
            // OnMouseDown applies.
            screenSystem.ShowRepeller();
        }

        private void OnRepellerDisabled()
        {
            Check();
        }

        private void Check()
        {
            // Deactivating its own gameObject hides the repeller entirely; the subscriptions made
            // in Awake stay alive, so a later enable event still reaches Check.
            gameObject.SetActive(IsEnabled);
            collector.SetActive(IsEnabled);
            
            foreach (var particle in particalSystems)
            {
                if (IsEnabled)
                {
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                }
            }
        }

        private void OnTimerTick(Null @null)
        {
            time.text = TimeUtils.SecondsToHHMMSS(repellerProcessor.PenaltyTimer);
        }

        public bool IsEnabled => repellerProcessor.IsEnabled;
    }
}

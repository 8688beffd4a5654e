/*
 * Drives one decorative rocket on a UI canvas. On its first LateUpdate after being enabled, it
 * places itself just left of the screen at a random height and sets padded bounds. It returns
 * itself once it passes the right, top or bottom bound. While it is active, a LeanTween sequence
 * keeps flashing the brightness of a private copy of its Spine material. A click opens the rocket
 * screen and returns the rocket, except while the clans view is shown or while a screen is open
 * and no teleport is pending. Returning despawns through the dispencer when one is set, and
 * destroys the object otherwise.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    [RequireComponent(typeof(RectTransform))]
    public class RocketBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Set by RocketDispencer on spawn. When it is null, ReturnItem destroys the object instead
        /// of despawning it.
        /// </summary>
        [NonSerialized]
        public RocketDispencer dispencer;
        /// <summary>
        /// Centre of the random start height, as a factor of the top-left y. spreadOrigin widens it
        /// both ways, so 0.5 and 0.2 give a factor between 0.3 and 0.7.
        /// </summary>
        [SerializeField] private float relativeOrigin = 0.5f;

        [SerializeField] private float spreadOrigin = 0.2f;

        [SerializeField] private Spine.Unity.SkeletonGraphic skeleton;

        /// <summary>
        /// Seconds for the rise to full brightness; the fall takes twice as long. With the defaults
        /// one cycle lasts 0.2 + 1.2 = 1.4 s: a 0.2 s rise, a 0.4 s fall, then 0.8 s at base
        /// brightness.
        /// </summary>
        private float flashingSpeed = 0.2f;
        private float flashingDelay = 1f;
        /// <summary>
        /// Peak brightness; UpdateFlashing maps the tween value 0..1 onto 1..brightnessMax.
        /// </summary>
        private float brightnessMax = 2f;
        
        private EffectReward reward;

        private IScreenData screenData;
        private ScreenSystem screenSystem;
        private TorroLor.Clans.ClanCore clanCore;
        private IGamingManager gamingManager;
        /// <summary>
        /// True while a flash cycle is scheduled, so LoopFlashing cannot start a second chain.
        /// </summary>
        private bool loopAnimation;
        private Material material;
        /// <summary>
        /// Return bounds set in Prepare, pushed outward by the rocket's larger side.
        /// </summary>
        private Vector2 topRight;
        private Vector2 bottomRight;
        /// <summary>
        /// Cleared on disable, so a reused pooled rocket is placed again on its next LateUpdate.
        /// </summary>
        private bool prepared;
        private RectTransform rectTransform;
        private SwimingBehaviour swimingBehaviour;
        private LTSeq sequence;

        private RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        public SwimingBehaviour SwimingBehaviour => swimingBehaviour ?? (swimingBehaviour = GetComponent<SwimingBehaviour>());
        public EffectReward Reward { get => reward; set => reward = value; }

        [Inject]
        private void Inject(IScreenData screenData, ScreenSystem screenSystem, IGamingManager gamingManager)
        {
            this.screenData = screenData;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
        }

        /// <summary>
        /// Clones the skeleton material so the brightness changes affect only this rocket and not
        /// others sharing the original.
        /// </summary>
        private void Awake()
        {
            clanCore = TorroLor.GameCore.BBGC.Features.GetFeature<TorroLor.GameCore.Features.Clans.ClansFeature>().Core;
            material = new Material(skeleton.material);
            skeleton.material = material;
        }

        public void ReturnItem()
        {
            if (dispencer != null)
            {
                dispencer.ReturnItem(this);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnEnable()
        {
            LoopFlashing();
        }

        /// <summary>
        /// Cancels tweens on this object and drops the sequence, so no pending step runs against a
        /// destroyed rocket.
        /// </summary>
        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            if (sequence != null)
            {
                sequence.reset();
            }

            sequence = null;
        }

        /// <summary>
        /// Ignored while the clans view is shown, and while any screen is open unless a teleport is
        /// pending.
        /// </summary>
        private void OnMouseDown()
        {
            if (clanCore.IsClansShowed)
            {
                return;
            }

            if (screenSystem.IsHasAnyScreen && !gamingManager.TeleportWaiting)
            {
                return;
            }

            screenSystem.ShowRocket();
            ReturnItem();
        }

        private void OnDisable()
        {
            // Forces Prepare on the next LateUpdate, so a reused rocket starts again from the left
            // edge.
            prepared = false;
            if (sequence != null)
            {
                sequence.reset();
            }

            sequence = null;
            // The reset sequence never reaches its last step, so OnEnable can start a new loop.
            loopAnimation = false;
        }

        private void LateUpdate()
        {
            // Preparing here rather than in OnEnable means the parenting done by RocketDispencer
            // after Spawn is already in place.
            if (!prepared) Prepare();
            
            var pos = transform.position;
            // The left side is not tested, since Prepare starts the rocket beyond it.
            if (pos.x > topRight.x || pos.y > topRight.y || pos.y < bottomRight.y)
            {
                ReturnItem();
            }
        }

        private void Prepare()
        {
            // Example: a 100 by 60 rect gives origin 100. The rocket then starts 100 units left of
            // the left edge and is returned once it goes more than 100 units past the right, top
            // or bottom edge.
            var origin = Mathf.Max(RectTransform.rect.width, RectTransform.rect.height);
            topRight = PositioningUtils.GetTopRightPosition(screenData.ScreenScale);
            topRight.x += origin;
            topRight.y += origin;

            bottomRight = PositioningUtils.GetBottomRightPosition(screenData.ScreenScale);
            bottomRight.x += origin;
            bottomRight.y -= origin;

            var topLeft = PositioningUtils.GetTopLeftPosition(screenData.ScreenScale);

            var pos = transform.position;
            pos.x = topLeft.x - origin;
            // Height is topLeft.y scaled by a random factor, so it is measured from y zero and not
            // from the bottom edge.
            pos.y = topLeft.y * UnityEngine.Random.Range(relativeOrigin - spreadOrigin, relativeOrigin + spreadOrigin);
            transform.position = pos;

            prepared = true;
        }

        /// <summary>
        /// Builds one flash cycle as a LeanTween sequence whose last step clears the flags and
        /// calls this method again, which makes the loop.
        /// </summary>
        private void LoopFlashing()
        {
            if (loopAnimation) return;

            if (sequence != null)
            {
                sequence.reset();
            }

            loopAnimation = true;
            sequence = LeanTween.sequence(true);
            sequence.append(() =>
            {
                // These checks use Unity's overloaded equality, so a destroyed rocket skips the
                // tween.
                if (this == null || gameObject == null) return;
                LeanTween.value(gameObject, UpdateFlashing, 0f, 1f, flashingSpeed);
            });
            sequence.append(flashingSpeed);
            sequence.append(() =>
            {
                if (this == null || gameObject == null) return;
                LeanTween.value(gameObject, UpdateFlashing, 1f, 0f, flashingSpeed * 2f);
            });
            sequence.append((flashingDelay + flashingSpeed));
            sequence.append(() =>
            {
                // The flags are cleared before the active check, so the loop stops on an inactive
                // rocket yet OnEnable can start it again.
                loopAnimation = false;
                sequence = null;
                if (this == null || gameObject == null || !gameObject.activeSelf) return;
                LoopFlashing();
            });
        }

        private void UpdateFlashing(float value)
        {
            // Value 0 gives brightness 1 and value 1 gives brightnessMax; for example, 0.5 gives
            // 1.5 with the default of 2.
            material.SetFloat("_Brightness", 1f + (brightnessMax - 1f) * value);
        }
    }
}

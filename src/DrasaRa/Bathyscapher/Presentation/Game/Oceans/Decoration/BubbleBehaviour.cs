/*
 * A tappable bubble drifts across the screen and carries an effect reward, which it reports to a
 * BubbleDispencer when opened. Assigning Reward loops the idle animation, sets the effect icon and
 * applies a fresh copy of the normal material. A tap with the repeller on passes the bubble to the
 * controller and swaps in the repeller material. Otherwise the bubble opens: the tap animation
 * plays, the reward is reported at once and the icon hides. The end event then returns the bubble,
 * and so does leaving the screen bounds. While enabled, a LeanTween loop pulses the icon and the
 * skeleton.
 */
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using Zenject;
using Spine;
using Spine.Unity;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Clans;
using TorroLor.GameCore.Graphic;
using TorroLor.Clans;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Repeller;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.RectTransform), typeof(SwimingBehaviour))]
    public class BubbleBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Together with spreadOrigin, this sets the start height as topRight.y times a random
        /// factor in [relativeOrigin - spreadOrigin, relativeOrigin + spreadOrigin]. With the
        /// defaults the factor is 0.3 to 0.7.
        /// </summary>
        [UnityEngine.SerializeField]
        private float relativeOrigin = 0.5f;

        [UnityEngine.SerializeField]
        private float spreadOrigin = 0.2f;

        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image iconEffect;

        [UnityEngine.SerializeField]
        private SkeletonGraphic skeleton;

        /// <summary>
        /// The idle animation is looped from the moment Reward is assigned.
        /// </summary>
        [UnityEngine.SerializeField]
        private string idleAnimationNames;

        /// <summary>
        /// The tap animation is played once, without looping, when the bubble opens.
        /// </summary>
        [UnityEngine.SerializeField]
        private string tapAnimationNames;

        /// <summary>
        /// Acted on only after the bubble has opened, so end events from the idle animation do
        /// nothing.
        /// </summary>
        [UnityEngine.SerializeField]
        private string endEventName = "End";

        /// <summary>
        /// Both materials are copied through SetMaterial, never assigned directly, so brightness
        /// changes stay per instance.
        /// </summary>
        [UnityEngine.SerializeField]
        private UnityEngine.Material normalMaterial;

        [UnityEngine.SerializeField]
        private UnityEngine.Material repellerMaterial;

        /// <summary>
        /// Timings are in seconds. A cycle takes flashingSpeed + flashingSpeed + flashingDelay,
        /// about 1.4 s with the defaults.
        /// </summary>
        private float flashingSpeed = 0.2f;
        private float flashingDelay = 1f;
        private float brightnessMax = 2f;
        private float sacaleMax = 1.1f;
        private float sacaleSpineMax = 1.2f;
        private float rotateMax = 10f;

        [System.NonSerialized]
        public BubbleDispencer dispencer;

        private UnityEngine.RectTransform rectTransform;
        private SwimingBehaviour swimingBehaviour;

        private ScreenSystem screenSystem;
        private IGamingManager gamingManager;
        private ClanCore clanCore;
        private RepellerProcessor repellerProcessor;
        private IScreenData screenData;
        private EffectReward reward;
        /// <summary>
        /// False until Prepare has run. OnDisable clears it, so a reused pooled bubble is placed
        /// again.
        /// </summary>
        private bool prepared;
        private UnityEngine.Vector2 topLeft;
        private UnityEngine.Vector2 bottomLeft;
        /// <summary>
        /// Set when a tap opens the bubble. It blocks further taps and allows the end event to
        /// return the bubble. Prepare clears it for reuse.
        /// </summary>
        private bool bubbleIsOpen;
        private Atlas atlas;
        /// <summary>
        /// The current material copy that brightness is written to. Each SetMaterial call replaces
        /// it.
        /// </summary>
        private UnityEngine.Material material;

        LTSeq sequence;
        bool loopAnimation;

        private UnityEngine.RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<UnityEngine.RectTransform>()); }
        }

        public SwimingBehaviour SwimingBehaviour
        {
            get { return swimingBehaviour ?? (swimingBehaviour = GetComponent<SwimingBehaviour>()); }
        }

        public EffectReward Reward
        {
            get { return reward; }

            // The normal material is applied last, so each new reward starts from a fresh copy
            // with default brightness.
            set
            {
                reward = value;
                SetAnimation(idleAnimationNames, true);
                SetIcon(reward);
                SetMaterial(normalMaterial);
            }
        }

        [Inject]
        private void Inject(IScreenData screenData, ScreenSystem screenSystem, IGamingManager gamingManager)
        {
            this.screenData = screenData;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
            repellerProcessor = gamingManager.State.RepellerProcessor;
        }

        private void Awake()
        {
            clanCore = BBGC.Features.GetFeature<ClansFeature>().Core;
            atlas = UICache.Instance.TakeAtlas("game");
        }

        private void Start()
        {
            skeleton.AnimationState.Event += AnimationEvent;
        }

        public void ReturnItem()
        {
            // A bubble without a reward has already been returned, so repeated calls do nothing.
            if (reward == null)
                return;

            if (dispencer != null)
                dispencer.ReturnItem(this);
            else
                UnityEngine.Object.Destroy(gameObject);
            // Cleared after the hand-off, so later calls from the end event or bounds check stop
            // at the guard.
            reward = null;
        }

        private void SetIcon(EffectReward effectReward)
        {
            // The icon sprite is looked up in the game atlas by the effect's tray icon name.
            var iconName = Effect.GetTrayIconName(effectReward.effectId);
            if (atlas != null)
            {
                var icon = atlas[iconName];
                iconEffect.sprite = icon;
                // The sprite's pixel size is converted to units. For example, 64 by 64 pixels at
                // 100 pixels per unit gives 0.64 by 0.64.
                this.iconEffect.rectTransform.sizeDelta = new UnityEngine.Vector2(icon.rect.width / icon.pixelsPerUnit, icon.rect.height / icon.pixelsPerUnit);
            }
        }

        private void SetMaterial(UnityEngine.Material material)
        {
            // Copying the material keeps brightness changes off the shared asset.
            this.material = new UnityEngine.Material(material);
            skeleton.material = this.material;
        }

        private void OnMouseDown()
        {
            // Taps are ignored while the clans view is shown, or while any screen is open unless a
            // teleport is pending.
            if (clanCore.IsClansShowed)
                return;

            if (screenSystem.IsHasAnyScreen && !gamingManager.TeleportWaiting)
                return;

            if (bubbleIsOpen)
                return;

            // With the repeller on, the controller collects the bubble and the bubble switches to
            // the repeller material. It does not open here.
            if (dispencer.RepellerController.IsEnabled)
            {
                dispencer.RepellerController.CollectBubble(this);
                SetMaterial(repellerMaterial);
            }
            else
            {
                // The flag is set before the tap animation starts, so that animation's end event
                // returns the bubble.
                bubbleIsOpen = true;
                SetAnimation(tapAnimationNames);
                // The reward is reported at tap time, not when the animation ends.
                StartIconAnimation();
            }
        }

        private void OnDestroy()
        {
            // Cancels tweens that target this object. The brightness value tweens are created on
            // it.
            LeanTween.cancel(gameObject);
            if (sequence != null)
                sequence.reset();
            sequence = null;
        }

        private void OnDisable()
        {
            prepared = false;
            if (sequence != null)
                sequence.reset();
            sequence = null;
            // The reset sequence never reaches its last step, so OnEnable can start a new loop.
            loopAnimation = false;
        }

        private void OnEnable()
        {
            LoopFlashing();
        }

        private void LateUpdate()
        {
            // Prepare runs lazily in the first LateUpdate, after the dispencer has reparented the
            // bubble and assigned Reward.
            if (!prepared)
                Prepare();

            var position = transform.position;
            // Only the left, top and bottom edges are checked. The right edge is not checked
            // because the bubble starts beyond it.
            if (position.x < topLeft.x || position.y > topLeft.y || position.y < bottomLeft.y)
                ReturnItem();
        }

        private void Prepare()
        {
            // The larger side of the rect is used as the margin. For a 120 by 80 rect the bubble
            // starts 120 beyond the right edge and is returned below topLeft.x - 120.
            var scale = UnityEngine.Mathf.Max(RectTransform.rect.width, RectTransform.rect.height);
            topLeft = PositioningUtils.GetTopLeftPosition(screenData.ScreenScale);
            topLeft.x -= scale;
            topLeft.y += scale;
            bottomLeft = PositioningUtils.GetBottomLeftPosition(screenData.ScreenScale);
            bottomLeft.x -= scale;
            bottomLeft.y -= scale;

            var topRight = PositioningUtils.GetTopRightPosition(screenData.ScreenScale);
            var position = transform.position;
            position.x = topRight.x + scale;
            // For example, with topRight.y 10 and the default factor of 0.3 to 0.7, the start y
            // falls between 3 and 7.
            position.y = topRight.y * UnityEngine.Random.Range(relativeOrigin - spreadOrigin, relativeOrigin + spreadOrigin);
            transform.position = position;

            prepared = true;
            // Reset here so a pooled bubble opened earlier can be tapped again.
            bubbleIsOpen = false;

            // Shown again because StartIconAnimation hid the icon on the previous opening.
            iconEffect.enabled = true;
        }

        private void StartIconAnimation()
        {
            var position = iconEffect.transform.position;
            var size = iconEffect.rectTransform.sizeDelta;
            // The icon's world position, its size and the z component of the rotation go with the
            // reward to the dispencer.
            var reward = new OceanReward(this.reward, position, size, rectTransform.rotation.z);
            dispencer.OnBubbleOpened(reward);
            iconEffect.enabled = false;
        }

        private void SetAnimation(string animationName, bool loop = false)
        {
            var data = skeleton.SkeletonData.FindAnimation(animationName);
            // A missing animation name is skipped, and the current animation keeps playing.
            if (data != null)
                skeleton.AnimationState.SetAnimation(0, data, loop);
        }

        private void AnimationEvent(TrackEntry entry, Event e)
        {
            if (endEventName.Equals(e.Data.Name) && bubbleIsOpen)
                ReturnItem();
        }

        private void LoopFlashing()
        {
            // Each step checks this == null, because a destroyed Unity object compares equal to
            // null while tweens may still fire.
            if (loopAnimation)
                return;

            if (sequence != null)
                sequence.reset();

            loopAnimation = true;

            sequence = LeanTween.sequence(true);
            sequence.append(() =>
            {
                if (this == null || gameObject == null)
                    return;
                LeanTween.value(gameObject, UpdateFlashing, 0, 1, flashingSpeed);
                LeanTween.scaleX(iconEffect.gameObject, sacaleMax, flashingSpeed);
                LeanTween.scaleY(iconEffect.gameObject, sacaleMax, flashingSpeed);
                LeanTween.rotateZ(iconEffect.gameObject, rotateMax, flashingSpeed);
            }
            );
            sequence.append(flashingSpeed);
            sequence.append(() =>
            {
                if (this == null || gameObject == null)
                    return;
                LeanTween.value(gameObject, UpdateFlashing, 1, 0, flashingSpeed * 2);
                LeanTween.scaleX(iconEffect.gameObject, 1, flashingSpeed * 2).setEaseOutBack();
                LeanTween.scaleY(iconEffect.gameObject, 1, flashingSpeed * 2).setEaseOutBack();

                // The skeleton swells to sacaleSpineMax while the icon shrinks back, so the pulse
                // passes from the icon to the bubble.
                LeanTween.scaleX(skeleton.gameObject, sacaleSpineMax, flashingSpeed);
                LeanTween.scaleY(skeleton.gameObject, sacaleSpineMax, flashingSpeed);
                LeanTween.rotateZ(iconEffect.gameObject, 0, flashingSpeed * 2).setEaseOutBack();
            }
            );
            sequence.append(flashingSpeed);
            sequence.append(() =>
            {
                if (this == null || gameObject == null)
                    return;
                // The skeleton eases back over flashingSpeed * 4, which is 0.8 s with the defaults
                // and overlaps the flashingDelay wait.
                LeanTween.scaleX(skeleton.gameObject, 1, flashingSpeed * 4).setEaseOutBack();
                LeanTween.scaleY(skeleton.gameObject, 1, flashingSpeed * 4).setEaseOutBack();
            }
            );
            sequence.append(flashingDelay);
            sequence.append(() =>
            {
                // The flags are cleared before the active check, so a disabled or destroyed bubble
                // leaves no running loop and OnEnable can start one again.
                loopAnimation = false;
                sequence = null;

                if (this == null || gameObject == null || !gameObject.activeSelf)
                    return;

                LoopFlashing();
            }
            );
        }

        void UpdateFlashing(float value)
        {
            // The material exists only after the first SetMaterial, so there is nothing to
            // brighten before Reward is assigned.
            if (material == null)
                return;
            // Maps value 0..1 to brightness 1..brightnessMax. For example, 0.5 gives 1.5 with the
            // default maximum of 2.
            material.SetFloat("_Brightness", (1 + (brightnessMax - 1) * value));
        }
    }
}

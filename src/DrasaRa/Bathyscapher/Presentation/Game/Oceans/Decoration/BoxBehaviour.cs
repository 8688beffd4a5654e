/*
 * A tappable box drifts across the screen, shows its damage state through Spine animations and
 * hands its reward to a BoxDispencer once opened. The dispencer spawns it and assigns Box, which
 * plays the animation for the current HP and sets the reward icon. On the first LateUpdate after
 * enabling, Prepare puts it just beyond the right edge at a random height and fixes the exit
 * bounds. A tap either passes the box to the repeller controller or damages it. The Spine end
 * event or leaving the bounds calls ReturnItem, which reports an opened box's reward and returns
 * the object. While enabled, a LeanTween sequence repeatedly pulses brightness, scale and
 * rotation.
 */
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boxes;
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

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.RectTransform), typeof(SwimingBehaviour))]
    public class BoxBehaviour : UnityEngine.MonoBehaviour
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
        private UnityEngine.UI.Image icon;

        [UnityEngine.SerializeField]
        private SkeletonGraphic skeleton;

        /// <summary>
        /// Indexed by the box's HP and clamped to the last entry. For example, with three names and
        /// HP 5 the third name plays.
        /// </summary>
        [UnityEngine.SerializeField]
        private string[] animationNames;

        /// <summary>
        /// When the skeleton fires an event with this name, the box is returned.
        /// </summary>
        [UnityEngine.SerializeField]
        private string endEventName = "end";

        [UnityEngine.SerializeField]
        private UnityEngine.GameObject root;

        /// <summary>
        /// Timings are in seconds. The pulse rises over flashingSpeed, falls over twice that, and
        /// the next cycle starts after flashingDelay plus flashingSpeed more, so one cycle takes
        /// about 1.4 s with the defaults.
        /// </summary>
        private float flashingSpeed = 0.2f;
        private float flashingDelay = 1f;
        private float brightnessMax = 2f;
        private float sacaleMax = 1.1f;
        private float rotateMax = 10f;

        [System.NonSerialized]
        public BoxDispencer dispencer;

        private UnityEngine.RectTransform rectTransform;
        private SwimingBehaviour swimingBehaviour;

        private ScreenSystem screenSystem;
        private IGamingManager gamingManager;
        private SoundManager soundManager;
        private ClanCore clanCore;
        private IScreenData screenData;
        private Box box;
        /// <summary>
        /// False until Prepare has run. OnDisable clears it, so a reused pooled box is placed
        /// again.
        /// </summary>
        private bool prepared;
        /// <summary>
        /// Exit bounds, widened by the box's larger side so the box is fully off screen before it
        /// is returned.
        /// </summary>
        private UnityEngine.Vector2 topLeft;
        private UnityEngine.Vector2 bottomLeft;
        private Atlas atlas;
        /// <summary>
        /// A per-instance copy of the skeleton material, so brightness changes do not affect other
        /// skeletons that share the source material.
        /// </summary>
        private UnityEngine.Material material;

        LTSeq sequence;
        /// <summary>
        /// True while a flashing sequence is in progress. It stops LoopFlashing from starting a
        /// second loop on top.
        /// </summary>
        bool loopAnimation;

        public Box Box
        {
            get { return box; }

            // Setting a box plays the animation for its HP, then sets the icon from its reward.
            set
            {
                box = value;
                UpdateView();
                SetIcon(box.reward);
            }
        }

        private UnityEngine.RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<UnityEngine.RectTransform>()); }
        }

        private SkeletonGraphic Skeleton
        {
            get { return skeleton ?? (skeleton = GetComponent<SkeletonGraphic>()); }
        }

        public SwimingBehaviour SwimingBehaviour
        {
            get { return swimingBehaviour ?? (swimingBehaviour = GetComponent<SwimingBehaviour>()); }
        }

        [Inject]
        private void Inject(IScreenData screenData, ScreenSystem screenSystem, IGamingManager gamingManager, SoundManager soundManager)
        {
            this.soundManager = soundManager;
            this.screenData = screenData;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
        }

        private void Awake()
        {
            clanCore = BBGC.Features.GetFeature<ClansFeature>().Core;
            atlas = UICache.Instance.TakeAtlas("game");
            // The material is copied once per instance here. UpdateFlashing writes brightness to
            // this copy.
            material = new UnityEngine.Material(skeleton.material);
            skeleton.material = material;
        }

        private void Start()
        {
            // Subscribed once in Start. A pooled box keeps this handler across reuse.
            Skeleton.AnimationState.Event += HandleAnimationEvent;
        }

        public void ReturnItem()
        {
            // Because box is cleared before the object is handed back, a second call in the same
            // frame (end event and bounds exit together) does nothing.
            if (box == null)
                return;

            if (box.IsOpen)
            {
                // Only an opened box reports a reward. The icon's world position, its size and the
                // z component of the rotation go with it.
                if (dispencer != null)
                {
                    var position = icon.transform.position;
                    var offset = icon.rectTransform.sizeDelta;
                    var reward = new OceanReward(box.reward, position, offset, rectTransform.rotation.z);
                    dispencer.OnBoxOpened(reward);
                }

                icon.enabled = false;
            }

            box = null;

            // Without a dispencer there is no pool to return to, so the object is destroyed.
            if (dispencer != null)
                dispencer.ReturnItem(this);
            else
                UnityEngine.Object.Destroy(gameObject);
        }

        private void SetIcon(Reward reward)
        {
            // These reward types show no icon here. Prepare also keeps the icon hidden for them.
            if ((reward.type == RewardType.Resource) || (reward.type == RewardType.Soft) || (reward.type == RewardType.Hard))
                return;

            if (atlas != null)
            {
                var icon = atlas[reward.SmallIconName];
                this.icon.sprite = icon;
                // The sprite's pixel size is converted to units. For example, a 64 by 64 pixel
                // sprite at 100 pixels per unit becomes 0.64 by 0.64.
                this.icon.rectTransform.sizeDelta = new UnityEngine.Vector2(icon.rect.width / icon.pixelsPerUnit, icon.rect.height / icon.pixelsPerUnit);
            }
        }

        private void OnMouseDown()
        {
            // Taps are ignored while the clans view is shown, or while any screen is open unless a
            // teleport is pending.
            if (clanCore.IsClansShowed)
                return;

            if (screenSystem.IsHasAnyScreen && !gamingManager.TeleportWaiting)
                return;

            if (box == null)
            {
                ReturnItem();
                return;
            }

            // An opened box is only waiting for its end animation, so further taps do nothing.
            if (box.IsOpen)
                return;

            // With the repeller on, the controller collects the box. Otherwise each tap takes
            // damage and shows the animation for the new HP.
            if (dispencer.RepellerController.IsEnabled)
            {
                dispencer.RepellerController.CollectBox(this);
            }
            else
            {
                box.Damage();
                UpdateView();
                soundManager.Play(TypesOfSound.BoxDamage, -1);
            }
        }

        private void OnDisable()
        {
            // Cleared so the next enable runs Prepare again and places the box anew.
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

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            if (sequence != null)
                sequence.reset();
            sequence = null;
        }

        private void LateUpdate()
        {
            // Prepare runs lazily in the first LateUpdate, after the dispencer has reparented the
            // box and assigned Box.
            if (!prepared)
                Prepare();

            var position = transform.position;
            // Only the left, top and bottom edges are checked. The right edge is not checked
            // because the box starts beyond it.
            if (position.x < topLeft.x || position.y > topLeft.y || position.y < bottomLeft.y)
                ReturnItem();
        }

        private void Prepare()
        {
            // The larger side of the rect is used as the margin. For a 150 by 100 rect the box
            // starts 150 beyond the right edge and is returned once x drops below topLeft.x - 150.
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

            icon.enabled = !(box.reward.type == RewardType.Resource || box.reward.type == RewardType.Soft || box.reward.type == RewardType.Hard);
        }

        private void UpdateView()
        {
            if (box == null)
            {
                ReturnItem();
                return;
            }

            if (animationNames.Length == 0)
                return;

            // HP selects the animation. The clamp keeps high HP values on the last name.
            var animation = animationNames[UnityEngine.Mathf.Min(box.HP, animationNames.Length - 1)];
            var data = Skeleton.SkeletonData.FindAnimation(animation);
            // A name missing from the skeleton data is skipped, and the current animation keeps
            // playing.
            if (data != null)
                Skeleton.AnimationState.SetAnimation(0, data, false);
        }

        private void HandleAnimationEvent(TrackEntry entry, Event e)
        {
            if (endEventName.Equals(e.Data.Name))
                ReturnItem();
        }

        private void LoopFlashing()
        {
            // Each step checks this == null, because a destroyed Unity object compares equal to
            // null while its tweens may still fire.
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
                LeanTween.scaleX(root, sacaleMax, flashingSpeed);
                LeanTween.scaleY(root, sacaleMax, flashingSpeed);
                LeanTween.rotateZ(root, rotateMax, flashingSpeed);
            }
            );
            // Waits for the rise to finish before starting the fall.
            sequence.append(flashingSpeed);
            sequence.append(() =>
            {
                if (this == null || gameObject == null)
                    return;
                LeanTween.value(gameObject, UpdateFlashing, 1, 0, flashingSpeed * 2);
                LeanTween.scaleX(root, 1, flashingSpeed * 2).setEaseOutBack();
                LeanTween.scaleY(root, 1, flashingSpeed * 2).setEaseOutBack();
                LeanTween.rotateZ(root, 0, flashingSpeed * 2).setEaseOutBack();
            }
            );
            // The fall takes flashingSpeed * 2, so with the defaults the box rests for about 0.8 s
            // before the last step restarts the loop.
            sequence.append(flashingDelay + flashingSpeed);
            sequence.append(() =>
            {
                // The flags are cleared before the active check, so a disabled or destroyed box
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
            // Maps value 0..1 to brightness 1..brightnessMax. For example, 0.5 gives 1.5 with the
            // default maximum of 2.
            material.SetFloat("_Brightness", (1 + (brightnessMax - 1) * value));
        }
    }
}

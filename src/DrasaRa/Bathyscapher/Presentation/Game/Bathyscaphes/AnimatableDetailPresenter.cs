/*
 * Detail presenter that shows a detail as a Spine skeleton loaded from an asset bundle. The base
 * class drives loading through LoadFromBundle, which stores the loaded SkeletonDataAsset and
 * signals onComplete. SetupView then builds the SkeletonGraphic, sizes it and starts the looping
 * idle animation if animation is enabled. Idle plays on track 1 and the active animation on track
 * 2, so the active one can be layered on top and cleared without touching idle.
 */
using TorroLor;
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.ViewModel.Game.Bathyscaphe;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Skeleton = Spine.Skeleton;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    public class AnimatableDetailPresenter : DetailPresenter
    {
        public bool IsAnimatable
        {
            get => isAnimatable;
            set
            {
                // When this inspector flag is set, outside callers cannot change the setting, and
                // the serialized isAnimatable value is kept.
                if (ignoreExternalSetingAnimatable)
                    return;

                if (isAnimatable == value)
                    return;

                isAnimatable = value;
                // Before Start, the view is built by Start itself, so only later changes rebuild
                // it here.
                if (started)
                    UpdateView();
            }
        }

        [SerializeField]
        private GameObject spineObject;

        [SerializeField]
        private string detailPathTemplate = "Assets/Spines/Details/{0}/{0}_SkeletonData.asset";

        [SerializeField]
        private float spineScale = 0.5f;

        [SerializeField]
        [SpineAnimation]
        private string activeAnimationName = "active";

        [SerializeField]
        [SpineAnimation]
        private string idleAnimationName = "idle";

        [SerializeField]
        private bool ignoreExternalSetingAnimatable = false;

        [SerializeField]
        private bool isAnimatable = false;

        private BundlerManager bundler;

        private SkeletonGraphic spineGraphic;

        protected override string DetailPathTemplate => detailPathTemplate;

        /// <summary>
        /// Fetched lazily from spineObject and cached; spineObject must carry a SkeletonGraphic.
        /// </summary>
        private SkeletonGraphic SpineGraphic => spineGraphic ?? (spineGraphic = spineObject.GetComponent<SkeletonGraphic>());

        private RectTransform spineRect;

        private RectTransform SpineRect => spineRect ?? (spineRect = spineObject.GetComponent<RectTransform>());

        private SkeletonDataAsset data;

        [Inject]
        private void Inject(BundlerManager bundler)
        {
            this.bundler = bundler;
        }

        protected sealed override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            started = true;
            UpdateView();
        }

        public void StartActiveAnimation()
        {
            var activeAnimation = SpineGraphic.SkeletonData.FindAnimation(activeAnimationName);
            // Does nothing when animation is disabled or the skeleton has no animation with that
            // name.
            if (isAnimatable && activeAnimation != null)
            {
                SpineGraphic.AnimationState.SetAnimation(2, activeAnimation, true);
            }
        }

        public void StopActiveAnimation()
        {
            // Only track 2 is cleared, so the idle loop on track 1 keeps playing.
            SpineGraphic.AnimationState.ClearTrack(2);
        }

        protected override void LoadFromBundle(string name, Block onComplete)
        {
            if (Disposed)
                return;

            // Loading is asynchronous; the result arrives in OnSkeletonLoaded.
            bundler.LoadAsset<SkeletonDataAsset>(Bundle, name, info => OnSkeletonLoaded(info, onComplete));
        }

        protected override void SetupView()
        {
            // Nothing is shown until a skeleton has been loaded.
            if (data == null)
                return;

            // The scale is set before Initialize so the skeleton is built at that scale.
            data.scale = spineScale;
            SpineGraphic.Clear();
            SpineGraphic.skeletonDataAsset = data;
            SpineGraphic.Initialize(true);

            SpineRect.pivot = pivot;
            SpineRect.anchorMin = pivot;
            SpineRect.anchorMax = pivot;
            SpineGraphic.SetNativeSize();
            SpineRect.localPosition = Vector2.zero;

            var skeletonData = data.GetSkeletonData(true);
            // Size is the skeleton data bounds times the scale, rounded: a 300 by 200 skeleton at
            // 0.5 gives 150 by 100. Both the spine rect and the presenter rect get this size, so
            // the presenter's bounds match the skeleton.
            var size = new Vector2(Mathf.Round(skeletonData.Width * spineScale),
                Mathf.Round(skeletonData.Height * spineScale));

            SpineRect.sizeDelta =  size;
            Rect.sizeDelta = size;

            var idleAnimation = SpineGraphic.SkeletonData.FindAnimation(idleAnimationName);
            if (isAnimatable && idleAnimation != null)
            {
                SpineGraphic.AnimationState.SetAnimation(1, idleAnimation, true);
            }

            SpineGraphic.SetAllDirty();
        }

        private void OnSkeletonLoaded(AssetLoadInfo<SkeletonDataAsset> loadInfo, Block onComplete)
        {
            if (Disposed)
                return;

            // A result for a bundle other than the current one is stale and dropped, so a late
            // load cannot overwrite a newer skeleton.
            if (loadInfo.bundle != Bundle)
                return;

            data = loadInfo.asset;
            DelegateUtils.SafeInvoke(onComplete);
        }
    }
}

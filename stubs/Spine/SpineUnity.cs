// Stand-in for spine-unity (Spine's Unity runtime; not available here), only what src/Spine/Unity lacks.
// A SkeletonGraphic draws nothing: Initialize builds a Skeleton and an AnimationState from its SkeletonDataAsset,
// and each frame its Update advances the AnimationState by Time.deltaTime (so animations complete and fire their
// events). A SkeletonDataAsset loaded from a blank asset bundle has no animations, skins or size.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public float scale = 0.01f;
        [NonSerialized] private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            return skeletonData ?? (skeletonData = new SkeletonData { Name = name });
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] private Skeleton skeleton;
        [NonSerialized] private AnimationState state;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;
        public Skeleton Skeleton => skeleton;
        public SkeletonData SkeletonData => skeleton?.Data;
        public AnimationState AnimationState => state;

        protected override void Awake()
        {
            base.Awake();
            if (skeletonDataAsset != null)
                Initialize(false);
        }

        // Without a data asset nothing is built and AnimationState stays null.
        public void Initialize(bool overwrite)
        {
            if (skeleton != null && !overwrite)
                return;
            if (skeletonDataAsset == null)
                return;
            var data = skeletonDataAsset.GetSkeletonData(false);
            skeleton = new Skeleton(data);
            state = new AnimationState(data);
        }

        public void Clear()
        {
            skeleton = null;
            state = null;
        }

        public virtual void Update()
        {
            state?.Update(Time.deltaTime);
        }

        public override void SetNativeSize()
        {
            if (SkeletonData != null)
                rectTransform.sizeDelta = new Vector2(SkeletonData.Width, SkeletonData.Height);
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
    }

    public class MeshGenerator
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : Attribute
    {
    }
}


namespace Spine.Unity.Playables {
	/// <summary>Delegate for per-keyframe user-defined SkeletonAnimation AnimationStateEvent callbacks in a SkeletonAnimationPlayable.</summary>
	public delegate void SpineEventDelegate (Event e);
}

namespace Spine.Unity {
	public delegate void UpdateBonesDelegate (ISkeletonAnimation animated);

	public interface ISkeletonAnimation {
		/// <summary>
		/// Raised in order: local, then world, then complete. Each receives the animated skeleton
		/// itself.
		/// </summary>
		event UpdateBonesDelegate UpdateLocal;
		event UpdateBonesDelegate UpdateWorld;
		event UpdateBonesDelegate UpdateComplete;

		/// <summary>
		/// Local to this animated skeleton instance. Corresponds to SkeletonRenderer.skeleton.</summary>
		Skeleton Skeleton { get; }
	}
}

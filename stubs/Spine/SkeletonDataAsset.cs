// Stands in for the Spine runtime's SkeletonDataAsset, the asset holding a skeleton's data, whose
// animations src/ reads. No skeleton files exist here, so no renderer has one and every skeleton
// plays without data (see Spine.Skeleton, Spine.AnimationState).
using Spine;
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	public SkeletonData skeletonData;
}

// Stands in for the Spine runtime's SkeletonDataAsset, the asset a SkeletonRenderer reads its
// skeleton data from (skeletonData: bones and animations). No skeleton files exist here, so a
// renderer without one plays the data-less skeleton (see Spine.Skeleton, Spine.AnimationState).
using Spine;
using UnityEngine;

public class SkeletonDataAsset : ScriptableObject
{
	public SkeletonData skeletonData;
}

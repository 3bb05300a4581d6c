// Stands in for the Spine runtime's BoneFollower: keeps its object on a bone (boneName) of a
// skeleton (skeletonRenderer), and turned with it if followBoneRotation, each frame after the
// skeleton's update.
using Spine;
using UnityEngine;

public class BoneFollower : MonoBehaviour
{
	public SkeletonRenderer skeletonRenderer;
	public string boneName;
	public bool followBoneRotation = true;

	void LateUpdate()
	{
		if (skeletonRenderer == null || skeletonRenderer.skeleton == null || string.IsNullOrEmpty(boneName))
		{
			return;
		}
		Bone bone = skeletonRenderer.skeleton.FindBone(boneName);
		if (bone == null)
		{
			return;
		}
		Transform skeletonTransform = skeletonRenderer.transform;
		transform.position = skeletonTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0f));
		if (followBoneRotation)
		{
			transform.rotation = skeletonTransform.rotation * Quaternion.Euler(0f, 0f, bone.WorldRotation);
		}
	}
}

// Stands in for the Spine runtime's BoneFollower: keeps its object on a bone (boneName) of a
// skeleton (skeletonRenderer), each frame after the skeleton's update. src/ adds it with
// followBoneRotation off, so it only moves.
using Spine;
using UnityEngine;

public class BoneFollower : MonoBehaviour
{
	public SkeletonRenderer skeletonRenderer;
	public string boneName;
	public bool followBoneRotation;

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
		transform.position = skeletonRenderer.transform.TransformPoint(new Vector3(bone.worldX, bone.worldY, 0f));
	}
}

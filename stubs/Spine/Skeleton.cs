// Stands in for the Spine runtime's Spine.Skeleton: the bones of one skeleton instance, found
// by name. A skeleton without data has the one bone every skeleton has, "root", at the origin.
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		public readonly SkeletonData Data;
		public List<Bone> bones = new List<Bone>();

		public Skeleton(SkeletonData data)
		{
			Data = data;
			List<BoneData> boneDatas = data != null ? data.bones : new List<BoneData> { new BoneData("root", null) };
			foreach (BoneData boneData in boneDatas)
			{
				Bone parent = boneData.parent != null ? bones[boneDatas.IndexOf(boneData.parent)] : null;
				bones.Add(new Bone(boneData, parent));
			}
			UpdateWorldTransform();
		}

		public Bone FindBone(string boneName)
		{
			foreach (Bone bone in bones)
			{
				if (bone.Data.name == boneName)
				{
					return bone;
				}
			}
			return null;
		}

		void UpdateWorldTransform()
		{
			foreach (Bone bone in bones)
			{
				bone.UpdateWorldTransform();
			}
		}
	}
}

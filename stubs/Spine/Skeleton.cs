// Stands in for the Spine runtime's Spine.Skeleton: the bones of one skeleton instance, found
// by name. Without skeleton data (there are no data files here) it has the one bone every
// skeleton has, "root".
using System.Collections.Generic;

namespace Spine
{
	public class Skeleton
	{
		public List<Bone> bones = new List<Bone> { new Bone("root") };

		public Bone FindBone(string boneName)
		{
			return bones.Find(bone => bone.Name == boneName);
		}
	}
}

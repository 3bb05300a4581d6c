// Stands in for the Spine runtime's Spine.SkeletonData: a skeleton's bones (parents before
// children) and its animations, as loaded from a skeleton's data file. Without data files here,
// one is only made when someone fills it.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public List<BoneData> bones = new List<BoneData>();
		public List<Animation> animations = new List<Animation>();

		public Animation FindAnimation(string animationName)
		{
			foreach (Animation animation in animations)
			{
				if (animation.name == animationName)
				{
					return animation;
				}
			}
			return null;
		}
	}
}

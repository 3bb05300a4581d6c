// Stands in for the Spine runtime's Spine.SkeletonData, a skeleton's data file as loaded, of
// which src/ reads the animations. There are no such files here, so none is ever made.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		public List<Animation> animations = new List<Animation>();
	}
}

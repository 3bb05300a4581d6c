// Stands in for the Spine runtime's Spine.BoneData: a bone's name, parent and setup pose
// (position, rotation in degrees, scale) relative to its parent.
namespace Spine
{
	public class BoneData
	{
		public string name;
		public BoneData parent;
		public float x;
		public float y;
		public float rotation;
		public float scaleX = 1f;
		public float scaleY = 1f;

		public BoneData(string name, BoneData parent)
		{
			this.name = name;
			this.parent = parent;
		}
	}
}

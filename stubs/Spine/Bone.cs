// Stands in for the Spine runtime's Spine.Bone: a bone's world transform in its skeleton's
// space, the 2x2 matrix m00..m11 and the position worldX/worldY, which src/ reads to place
// effects and cameras on it. Without skeleton data the only bone is the root, at the origin
// and neither turned nor scaled.
namespace Spine
{
	public class Bone
	{
		internal readonly string Name;
		public float m00 = 1f;
		public float m01;
		public float m10;
		public float m11 = 1f;
		public float worldX;
		public float worldY;

		internal Bone(string name)
		{
			Name = name;
		}

		public float WorldX
		{
			get { return worldX; }
		}

		public float WorldY
		{
			get { return worldY; }
		}
	}
}

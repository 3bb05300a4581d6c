// Stands in for the Spine runtime's Spine.Bone: a bone of a skeleton and its world transform in
// skeleton space (the 2x2 matrix m00..m11 and the position worldX/worldY), worked out from its
// setup pose and its parent's world transform.
using System;

namespace Spine
{
	public class Bone
	{
		public readonly BoneData Data;
		public readonly Bone Parent;
		public float m00;
		public float m01;
		public float m10;
		public float m11;
		public float worldX;
		public float worldY;

		public Bone(BoneData data, Bone parent)
		{
			Data = data;
			Parent = parent;
		}

		public float WorldX
		{
			get { return worldX; }
		}

		public float WorldY
		{
			get { return worldY; }
		}

		/// <summary>
		/// World rotation in degrees, from the world matrix.
		/// </summary>
		public float WorldRotation
		{
			get { return (float)(Math.Atan2(m10, m00) * 180.0 / Math.PI); }
		}

		/// <summary>
		/// The parent must be updated first.
		/// </summary>
		public void UpdateWorldTransform()
		{
			double radians = Data.rotation * Math.PI / 180.0;
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			float a = cos * Data.scaleX;
			float b = -sin * Data.scaleY;
			float c = sin * Data.scaleX;
			float d = cos * Data.scaleY;
			if (Parent == null)
			{
				m00 = a;
				m01 = b;
				m10 = c;
				m11 = d;
				worldX = Data.x;
				worldY = Data.y;
				return;
			}
			m00 = Parent.m00 * a + Parent.m01 * c;
			m01 = Parent.m00 * b + Parent.m01 * d;
			m10 = Parent.m10 * a + Parent.m11 * c;
			m11 = Parent.m10 * b + Parent.m11 * d;
			worldX = Parent.m00 * Data.x + Parent.m01 * Data.y + Parent.worldX;
			worldY = Parent.m10 * Data.x + Parent.m11 * Data.y + Parent.worldY;
		}
	}
}

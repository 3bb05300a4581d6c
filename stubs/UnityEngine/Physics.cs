// Stands in for the Unity engine: physics. Plain holders: colliders and bodies keep their settings,
// nothing collides and Physics.Raycast finds nothing.
using System;

namespace UnityEngine
{
	public enum ForceMode { Impulse = 1 }

	// what Camera.ScreenPointToRay hands to Physics.Raycast; as Raycast finds nothing, the ray carries nothing
	public struct Ray { }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { hitInfo = new RaycastHit(); return false; }
	}

	public class Collider : Component
	{
		bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get; set; }
		/// <summary>
		/// A zero-size box at the transform's position, unlike Unity, which gives the collider's
		/// world-space extent.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}

	public class CharacterController : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
	}

	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		/// <summary>
		/// Does nothing here, while Unity changes the body's velocity.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode) { }
	}

	public struct JointLimits
	{
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
		public Vector3 axis { get; set; } = Vector3.right;
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class HingeJoint : Joint
	{
		public JointLimits limits { get; set; }
		public bool useLimits { get; set; }
	}
}

/*
 * Holds tuning values for the dungeon field's characters and touch handling. Instance stays null
 * until Awake has registered a component in the static weak reference.
 */
using UnityEngine;

public class TGDungeonFieldConst : MonoBehaviour {
	static System.WeakReference s_Instance = new System.WeakReference (null);
	
	void Awake () {
		s_Instance.Target = this;
	}

	public static TGDungeonFieldConst Instance {
		get {
			return (TGDungeonFieldConst)s_Instance.Target;
		}
	}

	public Vector3 CharacterScale;
	public Vector3 CharacterOffset;
	public float MoveScale = 2.0f;
	public float MoveSpeed = 20.0f;
	public float TabNodeRadius = 10.0f;
}

/*
 * Holds field tuning values set on a scene component and exposes the most recently awakened one
 * through the static Instance, which is null before any Awake runs.
 */
using UnityEngine;

public class TGFieldConst : MonoBehaviour
{
	public Vector3 CharacterScale;
	public Vector3 CharacterOffset = Vector3.zero;

	public AnimationCurve CharFadeEffectCurve;
	public AnimationCurve ExteriorEffectEnterCurve;
	public AnimationCurve ExteriorEffectLeaveCurve;
	public float ExteriorEffectTime = 0.5f;

	/// <summary>
	/// A weak reference, so this static does not by itself keep the component reachable.
	/// </summary>
	private static System.WeakReference s_Instance = new System.WeakReference (null);

	/// <summary>
	/// MoveToNode multiplies these: 20 × 2 gives 40 units per second on foot.
	/// </summary>
	public float MoveScale = 2f;
	public float MoveSpeed = 20f;

	public float CharFadeEffectTime = 0.5f;

	public float TabNodeRadius = 10f;

	public float SceneTransitionDuration = 0.5f;

	public float NodeConquerNotifyDuration = 1.5f;
	public float UnlockNodeNotifyDuration = 1.5f;

	public float FieldObjMaxGrayVal = 0.7f;
	public float FieldObjMinColor = 70f;

	public float FieldRoadMinAlpha = 0.3f;
	public float FieldRoadMinColor = 70f;

	public float RaidMobRoamingRange = 10f;

	void Awake ()
	{
		s_Instance.Target = this;
	}

    public static TGFieldConst Instance
	{
		get
		{
			return s_Instance.Target as TGFieldConst;
		}
	}
}

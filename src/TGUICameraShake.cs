/*
 * A camera shake that registers itself as the weak Instance in Awake, defaults camTransform to its
 * own transform, and reports Time.unscaledDeltaTime, which ignores Time.timeScale.
 */
using UnityEngine;

public class TGUICameraShake : TGCameraShake
{
	private static System.WeakReference s_Instance = new System.WeakReference( null );
	public static TGUICameraShake Instance
	{
		get { return (TGUICameraShake)s_Instance.Target; }
	}
	public override void Awake()
	{
		s_Instance.Target = this;
		if( camTransform == null )
		{
			camTransform = GetComponent<Transform>();
		}
	}

	public override float GetDeltatime()
	{
		return Time.unscaledDeltaTime;
	}
}

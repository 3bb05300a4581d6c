/*
 * Triggers the shared camera shake once, Delay seconds after start, with the settings held on this
 * component.
 */
using UnityEngine;
using System.Collections;

public class TGCameraShakeAutoStart : MonoBehaviour 
{
	public float shakeDuration = 0f;
	public float Delay = 0.3f;
	
	public float shakeAmount = 0.7f;
	public float decreaseFactor = 1.0f;
	
	void Start()
	{
		StartCoroutine( Shake() );
	}
	
	IEnumerator Shake()
	{
		yield return TGUtil.GetWaitForSeconds(Delay);
		
		// A TGCameraShake must have run Awake by now, since Instance is not null-checked.
		TGCameraShake.Instance.shakeDuration = shakeDuration;
		
		TGCameraShake.Instance.shakeAmount = shakeAmount;
		
		TGCameraShake.Instance.decreaseFactor = decreaseFactor;
		
		TGCameraShake.Instance.StartCameraShake();
	}
}

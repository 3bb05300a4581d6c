/*
 * Shakes a camera transform by moving its local position out to a random point in its local XY
 * plane and back. Each pass repeats with a smaller amplitude until a time budget runs out, and
 * then the start position is restored. The most recent instance to run Awake is reachable through
 * the static Instance. Callers set shakeDuration, shakeAmount and decreaseFactor on it before
 * calling StartCameraShake, which restarts the StartShake coroutine by name. IsShakeOn blocks new
 * shakes, and DisableShake also cuts a running one short.
 */
using UnityEngine;
using System;
using System.Collections;

public class TGCameraShake : MonoBehaviour
{
	/// <summary>
	/// Length in seconds of one out-and-back leg toward a single random offset.
	/// </summary>
	private const float ShakeDurPerDir = 0.1f;
	
	public Transform camTransform;

	[System.NonSerialized]
	[HideInInspector]
	public float shakeDuration = 0f;
	bool isPlaying = false;

	[System.NonSerialized]
	[HideInInspector]
	public float shakeAmount = 0.7f;
	
	[System.NonSerialized]
	[HideInInspector]
	public float decreaseFactor = 1.0f;
	[System.NonSerialized]
	[HideInInspector]
	public Vector3 CameraOriPos  = Vector3.zero;
	
	[System.NonSerialized]
	[HideInInspector]
	public bool IsShakeOn = true;

	#region singleton
	/// <summary>
	/// Instance returns whichever object ran Awake last, or null before any has.
	/// </summary>
	static WeakReference s_Instance = new WeakReference(null);
	public virtual void Awake()
	{
		s_Instance.Target = this;
		
		if(camTransform == null)
		{
			camTransform = GetComponent<Transform>();
		}		
	}
	#endregion
	
	public bool IsPlaying{get {return isPlaying;}}
	
	public void StartCameraShake()
	{
		if(!IsShakeOn) return;
		
		if( isPlaying )
		{	
			// The position is restored before stopping because the new StartShake run records the
			// current local position as CameraOriPos; without this, a mid-shake offset would
			// become the new resting point.
			camTransform.localPosition = CameraOriPos;
			// Stopping by name works only because the coroutine is also started by its name
			// string.
			StopCoroutine( "StartShake");
		}

		StartCoroutine( "StartShake");
	}
	
	public void DisableShake()
	{
		if( isPlaying )
		{	
			camTransform.localPosition = CameraOriPos;
			StopCoroutine( "StartShake");
		}
		
		IsShakeOn =false;
	}
	
	public void EnableShake()
	{
		IsShakeOn = true;
	}
	
	/// <summary>
	/// Time step for the shake loop; subclasses can override it to supply a different clock.
	/// </summary>
	public virtual float GetDeltatime()
	{
		return Time.deltaTime;
	}

	IEnumerator StartShake()
	{
		CameraOriPos = camTransform.localPosition;
		isPlaying = true;
		float curAmount = 1f ;

		// If shakeDuration is zero or below, the loop is skipped and the camera is only restored,
		// so shakeDuration must be set before each start.
		while (shakeDuration > 0)
		{
			float processedTime = 0f;
			
			Vector3 shakeDest = UnityEngine.Random.insideUnitCircle  * curAmount * shakeAmount;
			
			while(processedTime <=ShakeDurPerDir)
			{
				// Squared progress through the leg, between 0 and 1: at 0.05 s it is 0.25, and at
				// 0.08 s it is 0.64.
				float timRatio = processedTime * processedTime/(ShakeDurPerDir * ShakeDurPerDir);
				Mathf.Clamp01(timRatio);
				
				// The offset rises to the full shakeDest at ratio 0.5 and falls back to zero at 1;
				// for example, ratio 0.25 gives half of shakeDest and ratio 0.64 gives 0.72 of it.
				if(timRatio > 0.5f)
				{
					camTransform.localPosition = CameraOriPos + shakeDest * (1- timRatio)* 2f;
				}
				else
				{
					camTransform.localPosition = CameraOriPos + shakeDest * timRatio * 2f;
				}

				yield return TGUtil.WaitForEndOfFrame;
				
				processedTime += GetDeltatime();
			}
			
			// Each leg subtracts its real elapsed time, a little over 0.1 s, from the budget, and
			// with decreaseFactor 1 it lowers the amplitude multiplier by about 0.1.
			shakeDuration -= processedTime;
			curAmount -= Mathf.Clamp01(processedTime * decreaseFactor);
			yield return TGUtil.WaitForEndOfFrame;
		}
		
		shakeDuration = 0f;
		 camTransform.localPosition = CameraOriPos;
		
		isPlaying = false;
	}
	
	public static TGCameraShake Instance
	{
		get {
			return (TGCameraShake) s_Instance.Target;
		}
	}
}

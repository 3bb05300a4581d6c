/*
 * Turns NGUI-style press and release callbacks into a SendMessage call on a target object, chosen
 * by the Trigger mode. A press starts the IsPressing coroutine, which counts unscaled time up to
 * PressTime. OnHold fires when that count completes. OnTap fires on release only if the count is
 * still below PressTime and the draggable camera has scrolled less than TabNodeRadius. OnTouched
 * and OnReleased fire directly in OnPress. Every mode ends in Send, which plays a touch sound and
 * passes this component's own gameObject as the message argument.
 */
using System.Collections;
using UnityEngine;

public class TGTouchMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnTap,
		OnHold,
		OnTouched,
		OnReleased,
		OnOver
	}

	/// <summary>
	/// Seconds of real time that separate a tap from a hold.
	/// </summary>
	public const float PressTime = 0.3f;
	
	public GameObject target;
	public string functionName;
	public Trigger trigger;
	public bool includeChildren = false;
	/// <summary>
	/// Largest camera scroll distance, in TotalScroll units, at which a release still counts as a
	/// tap.
	/// </summary>
	public float TabNodeRadius;

	private bool mStarted = false;
	private bool mHighlighted = false;
	
	private bool mStartDrag = false;
	private bool _IsPressed = false;
	private float AccumTime = 0.0f;

	private void Start ()
	{
		mStarted = true;
	}

	void OnEnable ()
	{
		if (mStarted && mHighlighted)
		{
			if(TGBattle.Instance) OnHover(UICamera.IsHighlighted(gameObject));
			else OnHover(UICamera.IsHighlighted(gameObject));
		}
	}

	void OnHover (bool isOver)
	{	
	}

	public bool IsPressed
	{
		get
		{
			return _IsPressed;
		}
	}

	void OnPress (bool isPressed)
	{
		// While the camera component exists but is disabled, presses are ignored completely, so no
		// state or coroutine is touched.
		if (TGDraggableCamera.Instance && !TGDraggableCamera.Instance.enabled)
		{
			return;
		}

		if (enabled)
		{
			if (isPressed)
			{
				_IsPressed = true;				
				// Started by name so the StopCoroutine("IsPressing") call on release can find and
				// stop it.
				StartCoroutine("IsPressing");

				if (trigger == Trigger.OnTouched)
				{
					TGLogHandler.DebugLog("OnTouched", TGLog.LogType.Input);
					Send();
				}
			}
			
			if (!isPressed)
			{			
				mStartDrag = false;
				
				if (trigger == Trigger.OnReleased)
				{
					TGLogHandler.DebugLog("OnReleased", TGLog.LogType.Input);
					Send();
				}

				_IsPressed = false;
				StopCoroutine("IsPressing");

				// AccumTime keeps the value it reached when the coroutine was stopped: a release
				// after 0.2 s leaves 0.2, below 0.3, so a tap is sent; after 0.5 s the loop has
				// already ended at 0.3 or more, so no tap is sent.
				if (trigger == Trigger.OnTap && AccumTime < PressTime)
				{
					if (TGDraggableCamera.Instance == null || TGDraggableCamera.Instance.TotalScroll < TabNodeRadius)
					{
						Send();
					}
				}
			}
		}
		else mStartDrag = false;
	}

	IEnumerator IsPressing()
	{
		AccumTime = 0.0f;
		
		while (AccumTime < PressTime)
		{
			// Unscaled time keeps the hold threshold in real seconds when the game is
			// slowed, sped up or paused.
			AccumTime += Time.unscaledDeltaTime;

			yield return TGUtil.WaitForEndOfFrame;
		}

		// Reached only when the press lasted at least PressTime, because release stops the
		// coroutine before this point.
		if (trigger == Trigger.OnHold && mStartDrag == false)
		{
			Send();
		}

		yield return null;
	}

	void OnClick ()
	{
	}

	void OnDoubleClick ()
	{
	}

	void Send ()
	{
		if (string.IsNullOrEmpty(functionName))
		{
			return;
		}
		
		// The fallback is stored in the field, so later sends reuse it.
		if (target == null)
		{
			target = gameObject;
		}

		// The building component on either this object or the target selects the town sound.
		if (GetComponent<TGHolyTownBuilding>() != null || target.GetComponent<TGHolyTownBuilding>() != null)
		{
			// Holytown OBject
			TGSoundManager.Instance.PlaySound(1065, true);
		}
		else
		{
			// Field Node
			TGSoundManager.Instance.PlaySound(TGGlobal.SEFieldNodeTouch, true);
		}
		if (includeChildren)
		{
			// The array includes the target itself, so it also receives the message.
			Transform[] is_array = target.GetComponentsInChildren<Transform>();

			for (int i = 0, imax = is_array.Length; i < imax; ++i)
			{
				Transform child = is_array[i];
				child.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

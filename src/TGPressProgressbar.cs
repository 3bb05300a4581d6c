/*
 * Shows a press-and-hold gauge at the touch point that fills over 0.3 seconds and then calls a
 * callback once. OnPressedSlot restarts a coroutine that places the gauge, adds unscaled time each
 * frame and feeds the fill ratio to SetPressEffect. The hold is dropped if a drag starts or the
 * given root object is inactive or destroyed, and OnReleaseSlot and OnDrag stop it from outside.
 * GetPos turns the touch pixel position into UI coordinates against a 1280 x 720 reference.
 */
using UnityEngine;
using System.Collections;
using System;

public class TGPressProgressbar : MonoBehaviour 
{

	public delegate void EndCallBack();

	public GameObject Root ;

    /// <summary>
    /// Seconds held so far; reset on each new press.
    /// </summary>
    private float presstime = 0;

	private UISprite  PressEffect;
		
	private Vector3 StartPos = Vector3.zero;

	/// <summary>
	/// The hold continues only while this object exists and is active.
	/// </summary>
	private GameObject RootActive;

	private static WeakReference s_Instance = new WeakReference(null); 

	void DummyFunc()
	{

	}


	void Awake()
	{
		s_Instance.Target = this;
		Root = TGUtil.GetChild(transform, "Root");
		PressEffect = TGUtil.GetChild(Root.transform,"spr_InImg").GetComponent<UISprite>();

		Root.SetActive( false );
	}

	public bool IsShow()
	{
		return Root.activeSelf;
	}

	public void OnPressedSlot( EndCallBack InCallBack ,GameObject _RootActive )
	{
		RootActive = _RootActive;
		presstime = 0;

		// A null callback is replaced with an empty one so the coroutine can call it without a
		// check.
		if ( InCallBack == null ) 
		{
			InCallBack = new EndCallBack( DummyFunc );
		}

		// Stopping by name only affects a coroutine started by name, which is why both calls use
		// the string form; a new press drops any earlier hold.
		StopCoroutine("pressedSlot");
	    StartCoroutine("pressedSlot",InCallBack);

	}

	IEnumerator pressedSlot( EndCallBack InCallBack )
	{

		StartPos = GetPos ();
		Root.transform.localPosition = StartPos;

		while( !UICamera.isDragging && RootActive != null && RootActive.activeSelf )
		{
			// Unscaled time keeps the hold length the same when Time.timeScale is changed.
			presstime += Time.unscaledDeltaTime;

			// The fill is the share of 0.3 seconds held; for example 0.15 seconds gives 0.5.
			SetPressEffect (presstime / 0.3f);
			// Past 0.3 seconds the callback runs once, a short scale tween plays, and its end sets
			// the fill to 0, which hides the gauge.
			if (presstime > 0.3f) 
			{
				if ( InCallBack != null ) InCallBack();

				var tweener = TweenScale.Begin( Root.gameObject , 0.1f ,  Vector3.one );
				tweener.method = UITweener.Method.EaseIn;

				EventDelegate.Set( tweener.onFinished , delegate() 
				                  {
					SetPressEffect (0);
				}  );

				yield break;
			}
			yield return null;
		}

		// Reached when a drag starts or the root object is gone or inactive; the gauge is then
		// hidden.
		SetPressEffect (0);

	   
	}

	public void OnReleaseSlot()
	{
		StopCoroutine ("pressedSlot");

		Root.gameObject.SetActive (false);
		SetPressEffect (0);

	}

	public void OnDrag()
	{
		StopCoroutine ("pressedSlot");

		Root.gameObject.SetActive (false);
		SetPressEffect (0);
	}

	//게이지가 0 이하일때 비활성화.
	void  SetPressEffect( float curamount)
	{

		// A fill of 0 or less hides the gauge, while a positive fill shows it, starting a scale
		// tween when it appears.
		if ( curamount > 0 ) 
		{
			if ( !Root.gameObject.activeSelf ) 
			{
				Root.transform.localScale = Vector3.one;

				var tweener = TweenScale.Begin( Root.gameObject , 0.3f , Vector3.one );
				tweener.method = UITweener.Method.EaseIn;
				Root.gameObject.SetActive( true );
			}

			PressEffect.fillAmount = curamount;
			// The panel is enabled only above 0.15 fill, that is after about 0.045 seconds of
			// holding, so very short taps do not draw the gauge.
			GetComponent<UIPanel>().enabled =  curamount > 0.15f;
		}
		else
		{
			Root.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Returns the current touch position in local UI units with the origin at the screen center.
	/// </summary>
	Vector3 GetPos()
	{
		Vector2 vecScreenSize = NGUITools.screenSize;
		float screenRatio = vecScreenSize.x / vecScreenSize.y;
		float luaScreenRatio = 1280f / 720f;
		
		Vector3 pos = Vector3.zero;
		
		// Screens narrower than 16:9, such as 4:3, take the first branch and are scaled by width;
		// 16:9 and wider screens are scaled by height.
		if (luaScreenRatio > screenRatio) 
		{
			// The terms reduce to scaling by 1280 / width; on a 1024 x 768 screen a touch at x 512
			// gives 512 * 1.25 - 640 = 0.
			float ratio = 1280f / vecScreenSize.x * 720f / TGGlobal.UIActiveHeight;
			pos.y = ( UICamera.currentTouch.pos.y * ratio * TGGlobal.UIActiveHeight / 720f ) - TGGlobal.UIActiveHeight * 0.5f;
			pos.x = ( UICamera.currentTouch.pos.x * ratio * TGGlobal.UIActiveHeight / 720f ) - 640f;
		} 
		else 
		{
			// On a 1920 x 1080 screen the ratio is 0.667, so a touch at y 540 gives 360 - 360 = 0.
			float ratio = 720f / vecScreenSize.y;
			pos.y = UICamera.currentTouch.pos.y * ratio - 360f;
			pos.x = UICamera.currentTouch.pos.x * ratio - TGGlobal.UIActiveWidth * 0.5f;
		}
		
		return pos;
	}



	//-----------------------------------------

	public static TGPressProgressbar Instance
	{
		get
		{
			return s_Instance.Target as  TGPressProgressbar ;
		}
	}

}

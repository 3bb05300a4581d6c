using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Very simple button that sends out a message when the mouse hovers over it, presses it, or clicks on it.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button")]
public class UIButton : UIButtonColor
{
	/// <summary>
	/// Set only while onClick runs. A click arriving from inside another button's handler sees it
	/// non-null and does not execute.
	/// </summary>
	static public UIButton current;

	/// <summary>
	/// Whether the button will highlight its children when dragged with the mouse over it.
	/// </summary>

	public bool dragHighlight = false;

	/// <summary>
	/// Optionally specify a different sprite for the button's hover state.
	/// </summary>
	public string hoverSprite;

	/// <summary>
	/// Optionally specify a different sprite for the button's pressed state.
	/// </summary>
	public string pressedSprite;

	/// <summary>
	/// Optionally specify a different sprite for the button's disabled state.
	/// </summary>
	public string disabledSprite;

	/// <summary>
	/// Optional sprite names if you're using 2D sprites.
	/// </summary>
	public Sprite hoverSprite2D;
	public Sprite pressedSprite2D;
	public Sprite disabledSprite2D;

	/// <summary>
	/// If set to 'true', the sprite will be made pixel-perfect when clicked.
	/// </summary>

	public bool pixelSnap = false;

	// Cached values
	[System.NonSerialized] UISprite mSprite;
	[System.NonSerialized] UI2DSprite mSprite2D;
	[System.NonSerialized] string mNormalSprite;
	[System.NonSerialized] Sprite mNormalSprite2D;        
	#region Tong
	public bool IsSoundEditor = true;
	public int SoundIndex = 1054;

	private Collider ButtonCollider;
	
	public float ButtonDelay = 0.3f;
	private bool ButtonState = true;

	// 왕창 배치 UI의 민감도 상승 및 강화경험 슬롯등에서의 부드럽지않은 버튼 효과를 위해 Button에 Anim 추가, 2014.04.07
	public bool NormalPressedAnim = true;

	// 연출 루틴
	private float ProcessedTime;

	[System.NonSerialized]
	[HideInInspector]
	public bool NeedSetOriScale = true;

	[System.NonSerialized]
	[HideInInspector]
	public Vector3 OriScale = Vector3.one;
	#endregion

	#region Abyss
	public List<EventDelegate> onClick = new List<EventDelegate>();
	#endregion

    #region Abyss

	/// <summary>
	/// Enabled means the component and its collider are both enabled. With no collider the button
	/// always reads disabled.
	/// </summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			if (ButtonCollider && ButtonCollider.enabled)
				return true;

			return false;
		}
		set
		{
			if (isEnabled != value)
			{
				// Any running press animation is cut and the rest scale restored before the state
				// changes.
				StopCoroutine("ButtonPressedAnim");
				transform.localScale = OriScale;

				if (ButtonCollider != null)
				{
					ButtonCollider.enabled = value;
					SetState(value ? State.Normal : State.Disabled, false);
				}
			}
		}
	}

    #endregion

	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();

			// If the widget currently shows the normal sprite, the swap is immediate in any state.
			// Otherwise it only shows in the Normal state.
			if (mSprite != null && !string.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName)
			{
				mNormalSprite = value;
				SetSprite(value);
				NGUITools.SetDirty(mSprite);				
			}
			else
			{
				mNormalSprite = value;
				if (mState == State.Normal) SetSprite(value);
			}
		}
	}

	public Sprite normalSprite2D
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite2D;
		}
		set
		{
			if (!mInitDone) OnInit();

			if (mSprite2D != null && mNormalSprite2D == mSprite2D.sprite2D)
			{
				mNormalSprite2D = value;
				SetSprite(value);

				NGUITools.SetDirty(mSprite);
			}
			else
			{
				mNormalSprite2D = value;
				if (mState == State.Normal) SetSprite(value);
			}
		}
	}

	private void Awake()
	{
		// Every scale reset returns to OriScale, so it must hold the rest scale captured here.
		if( NeedSetOriScale == true )
			OriScale = transform.localScale;
	}

	/// <summary>
	/// 2D sprite support.
	/// </summary>

	protected override void OnInit()
	{
		base.OnInit();
		mSprite = mWidget as UISprite;
		mSprite2D = mWidget as UI2DSprite;
		if (mSprite != null) mNormalSprite = mSprite.spriteName;
		if (mSprite2D != null) mNormalSprite2D = mSprite2D.sprite2D;

	   ButtonCollider = GetComponent<Collider>();
	}

	protected override void OnEnable()
	{
		// Cleared on enable so a button disabled during the click delay starts clickable again.
		ButtonState = true;
		if (!mInitDone) OnInit();

		StopCoroutine("ButtonPressedAnim");
		transform.localScale = OriScale;

		if (isEnabled)
		{
			if (mInitDone) OnHover(UICamera.hoveredObject == gameObject);
		}
		else SetState(State.Disabled, true);
	}

	protected override void OnDragOver()
	{
		if (isEnabled && (dragHighlight || UICamera.currentTouch.pressed == gameObject))
			base.OnDragOver();
	}

	protected override void OnDragOut()
	{
		if (isEnabled && (dragHighlight || UICamera.currentTouch.pressed == gameObject))
			base.OnDragOut();
	}

	/// <summary>
	/// Call the event delegate.
	/// </summary>

	protected virtual void OnClick()
	{
		if (ButtonState)
		{
			// Clicks are locked even when the click does not execute, so every accepted tap starts
			// the delay.
			ButtonState = false;

            #region Abyss
			if (current == null && isEnabled)
			{
				current = this;
				EventDelegate.Execute(onClick);
				current = null;

                #region Tong
				if (IsSoundEditor && TGSoundManager.Instance != null)
				{
					TGSoundManager.Instance.PlaySound(SoundIndex, true);
				}
                #endregion				
			}
            #endregion

			// A delay of 0 unlocks at once. Otherwise the button is unlocked after ButtonDelay
			// seconds, 0.3 by default.
			if (ButtonDelay == 0)
			{
				ButtonState = true;
			}
			else
			{
				Invoke("RevertButtonState", ButtonDelay);
			}
		}
	}

	void RevertButtonState()
	{
		ButtonState = true;
	}    

	#region Tong
	protected override void OnPress(bool isPressed)
	{
		if (isPressed && isEnabled)
		{
			// Restarting from OriScale keeps repeated presses from compounding a mid-animation
			// scale.
			StopCoroutine("ButtonPressedAnim");
			transform.localScale = OriScale;

			StartCoroutine("ButtonPressedAnim");
		}
	}
	#endregion

	/// <summary>
	/// Update the sprite used on the button. Note that you should use this method over modifying the 'normalSprite' sprite itself.
	/// </summary>
    #region Abyss
	public override void SetState(State state, bool immediate)
	{
		base.SetState(state, immediate);

		if (mSprite != null)
		{
			switch (state)
			{
				case State.Normal: SetSprite(mNormalSprite); break;
				// Hover falls back to the normal sprite. Pressed and disabled with no sprite keep
				// whatever is shown, since SetSprite ignores empty values.
				case State.Hover: SetSprite(string.IsNullOrEmpty(hoverSprite) ? mNormalSprite : hoverSprite); break;
				case State.Pressed: SetSprite(pressedSprite); break;
				case State.Disabled: SetSprite(disabledSprite); break;
			}
		}
		else if (mSprite2D != null)
		{
			switch (state)
			{
				case State.Normal: SetSprite(mNormalSprite2D); break;
				case State.Hover: SetSprite(hoverSprite2D == null ? mNormalSprite2D : hoverSprite2D); break;
				case State.Pressed: SetSprite(pressedSprite2D); break;
				case State.Disabled: SetSprite(disabledSprite2D); break;
			}
		}
	}
    #endregion

	#region Tong	
	/// <summary>
	/// Three 0.05 s phases scale 1 → 0.95 → 1.02 → 1 of OriScale. The factor ProcessedTime * 20
	/// runs 0 to 1, so at 0.025 s the first phase gives 1 + (0.95 - 1) * 0.5 = 0.975.
	/// </summary>
	IEnumerator ButtonPressedAnim()
	{
		if (!NormalPressedAnim)
			yield break;

		float MinScale = 0.95f;
		float MaxScale = 1.02f;

		ProcessedTime = 0.0f;

		Vector3 curScale = Vector3.one;
		float elemScale = 0;
		while (ProcessedTime < 0.05f)
		{
			ProcessedTime += Time.deltaTime;
			// Clamping keeps the factor at 1 at most on a long frame, so no phase overshoots its
			// target.
			if (ProcessedTime > 0.05f)
				ProcessedTime = 0.05f;

			elemScale = curScale.x + (MinScale - curScale.x) * ProcessedTime * 20;

			transform.localScale = new Vector3(elemScale * OriScale.x, elemScale * OriScale.y, elemScale * OriScale.z);
			yield return TGUtil.WaitForEndOfFrame;
		}

		transform.localScale = new Vector3(MinScale * OriScale.x, MinScale * OriScale.y, MinScale * OriScale.z);

		ProcessedTime = 0.0f;
		curScale.x = MinScale;
		while (ProcessedTime < 0.05f)
		{
			ProcessedTime += Time.deltaTime;
			if (ProcessedTime > 0.05f)
				ProcessedTime = 0.05f;

			elemScale = curScale.x + (MaxScale - curScale.x) * ProcessedTime * 20;
			transform.localScale = new Vector3(elemScale * OriScale.x, elemScale * OriScale.y, elemScale * OriScale.z);
			yield return TGUtil.WaitForEndOfFrame;
		}

		transform.localScale = new Vector3(MaxScale * OriScale.x, MaxScale * OriScale.y, MaxScale * OriScale.z);

		ProcessedTime = 0.0f;
		curScale.x = MaxScale;
		while (ProcessedTime < 0.05f)
		{
			ProcessedTime += Time.deltaTime;
			if (ProcessedTime > 0.05f)
				ProcessedTime = 0.05f;

			elemScale = curScale.x + (1 - curScale.x) * ProcessedTime * 20;
			elemScale *= OriScale.x;
			transform.localScale = new Vector3(elemScale, elemScale, elemScale);
			yield return TGUtil.WaitForEndOfFrame;
		}

		transform.localScale = OriScale;		
	}
	#endregion

	#region Abyss
	/// <summary>
	/// Set the button's sprite.
	/// </summary>

	protected void SetSprite(string sp) 
	{
		// Null, empty or unchanged names are ignored, and pixel snapping only follows a real
		// change.
		if (mSprite != null && !string.IsNullOrEmpty(sp) && mSprite.spriteName != sp)
		{
			mSprite.spriteName = sp;
			if (pixelSnap) mSprite.MakePixelPerfect();
		}
	}

	/// <summary>
	/// Set the button's 2D sprite.
	/// </summary>

	protected void SetSprite(Sprite sp)
	{
		if (sp != null && mSprite2D != null && mSprite2D.sprite2D != sp)
		{
			mSprite2D.sprite2D = sp;
			if (pixelSnap) mSprite2D.MakePixelPerfect();
		}
	}
	#endregion
}

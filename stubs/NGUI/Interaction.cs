// Stands in for NGUI (a Unity UI library no registry serves): the event side. UICamera holds the
// touch state as plain data (there is no input on this host; whoever drives the UI sends the
// messages OnPress, OnClick, OnHover, OnDragStart, OnDrag, OnDragEnd, OnDragOver and OnDragOut to
// objects, as UICamera would). UIButtonColor tints its widget by state, UIButtonMessage forwards
// a click by name, UIEventTrigger runs its EventDelegate lists, UIRoot lists the UI roots.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	/// <summary>
	/// One pointer: where it is, how far it moved last, and what it pressed.
	/// </summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public GameObject pressed;
		public ClickNotification clickNotification = ClickNotification.Always;
	}

	static public List<UICamera> list = new List<UICamera>();

	static public Camera currentCamera;
	static public MouseOrTouch currentTouch;
	static public int currentTouchID = -1;
	static public GameObject hoveredObject;
	static public bool isDragging = false;
	static public Vector3 lastWorldPosition = Vector3.zero;

	static List<MouseOrTouch> mTouches = new List<MouseOrTouch>();

	/// <summary>
	/// The layers whose objects get events.
	/// </summary>
	public LayerMask eventReceiverMask = -1;

	void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>
	/// The touch of the id, made when first asked for.
	/// </summary>
	static public MouseOrTouch GetTouch(int id)
	{
		while (mTouches.Count <= id) mTouches.Add(new MouseOrTouch());
		return mTouches[id];
	}

	/// <summary>
	/// How many touches are pressing something now.
	/// </summary>
	static public int CountInputSources()
	{
		int count = 0;
		for (int i = 0; i < mTouches.Count; i++)
			if (mTouches[i].pressed != null) count++;
		return count;
	}

	static public bool IsHighlighted(GameObject go)
	{
		return go != null && hoveredObject == go;
	}

	/// <summary>
	/// Adds the layers to every UI camera's receiver mask, or takes them out.
	/// </summary>
	static public void ToggleReceiveMask(bool add, int mask)
	{
		for (int i = 0; i < list.Count; i++)
		{
			int m = list[i].eventReceiverMask;
			list[i].eventReceiverMask = add ? (m | mask) : (m & ~mask);
		}
	}
}

public class UIRoot : MonoBehaviour
{
	static public List<UIRoot> list = new List<UIRoot>();

	void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}

/// <summary>
/// Tints the target widget by state: normal (its own colour), hover, pressed or disabled.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	public GameObject tweenTarget;
	public Color hover = Color.white;
	public Color pressed = Color.white;
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[System.NonSerialized] protected Color mDefaultColor = Color.white;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] protected UIWidget mWidget;
	[System.NonSerialized] protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>
	/// Enabled and with an enabled collider.
	/// </summary>
	public virtual bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col != null && col.enabled;
		}
		set { enabled = value; }
	}

	/// <summary>
	/// Finds the widget to tint (on the target, itself by default) and keeps its colour as the
	/// normal one.
	/// </summary>
	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	void Start()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnEnable()
	{
		if (mInitDone) OnHover(UICamera.IsHighlighted(gameObject));
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && mWidget != null)
		{
			mState = State.Normal;
			mWidget.color = mDefaultColor;
		}
	}

	protected virtual void OnHover(bool isOver)
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		if (isPressed) SetState(State.Pressed, false);
		else SetState(UICamera.IsHighlighted(gameObject) ? State.Hover : State.Normal, false);
	}

	protected virtual void OnDragOver()
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		SetState(State.Pressed, false);
	}

	protected virtual void OnDragOut()
	{
		if (!isEnabled) return;
		if (!mInitDone) OnInit();
		SetState(State.Normal, false);
	}

	/// <summary>
	/// Moves to the state, tinting the widget at once or over the duration.
	/// </summary>
	public virtual void SetState(State state, bool immediate)
	{
		if (!mInitDone) OnInit();
		mState = state;
		if (mWidget == null) return;
		Color c;
		switch (state)
		{
			case State.Hover: c = hover; break;
			case State.Pressed: c = pressed; break;
			case State.Disabled: c = disabledColor; break;
			default: c = mDefaultColor; break;
		}
		if (immediate || duration <= 0f)
		{
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null) tc.enabled = false;
			mWidget.color = c;
		}
		else TweenColor.Begin(tweenTarget, duration, c);
	}
}

/// <summary>
/// On a click, calls the method of that name on the target (itself when none), with the clicked
/// object as argument.
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>
/// Runs a list of EventDelegates for each event the object gets. A press held for 0.3 s (the
/// game's hold time) runs onHold once.
/// </summary>
public class UIEventTrigger : MonoBehaviour
{
	const float HoldTime = 0.3f;

	static public UIEventTrigger current;

	public List<EventDelegate> onHoverOut = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onHold = new List<EventDelegate>();
	public List<EventDelegate> onDragStart = new List<EventDelegate>();
	public List<EventDelegate> onDrag = new List<EventDelegate>();
	public List<EventDelegate> onDragEnd = new List<EventDelegate>();

	bool mPressed = false;
	float mPressTime = 0f;

	void Run(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = null;
		}
	}

	void OnHover(bool isOver)
	{
		if (!isOver) Run(onHoverOut);
	}

	void OnPress(bool pressed)
	{
		mPressed = pressed;
		mPressTime = 0f;
		Run(pressed ? onPress : onRelease);
	}

	void Update()
	{
		if (!mPressed) return;
		mPressTime += Time.unscaledDeltaTime;
		if (mPressTime >= HoldTime)
		{
			mPressed = false;
			Run(onHold);
		}
	}

	void OnClick()
	{
		Run(onClick);
	}

	void OnDragStart()
	{
		mPressed = false;
		Run(onDragStart);
	}

	void OnDrag(Vector2 delta)
	{
		Run(onDrag);
	}

	void OnDragEnd()
	{
		Run(onDragEnd);
	}
}

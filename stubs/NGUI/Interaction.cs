// Stands in for NGUI (a Unity UI library no registry serves): the event side. UICamera holds the
// touch state as plain data (there is no input on this host: whoever drives the UI sends the
// messages, the start's user an OnClick to the button it taps). UIButtonColor keeps a button's
// state for src/UIButton.cs, UIButtonMessage forwards a click by name, UIEventTrigger holds the
// EventDelegate lists the code fills, UIRoot lists the UI roots.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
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
		public ClickNotification clickNotification;
	}

	static List<UICamera> mCameras = new List<UICamera>();
	static List<MouseOrTouch> mTouches = new List<MouseOrTouch>();

	static public Camera currentCamera;
	static public MouseOrTouch currentTouch;
	static public int currentTouchID;
	static public GameObject hoveredObject;
	static public bool isDragging;
	static public Vector3 lastWorldPosition;

	/// <summary>
	/// The layers whose objects get events.
	/// </summary>
	public LayerMask eventReceiverMask;

	void OnEnable()
	{
		if (!mCameras.Contains(this)) mCameras.Add(this);
	}

	void OnDisable()
	{
		mCameras.Remove(this);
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
		return mTouches.FindAll(t => t.pressed != null).Count;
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
		foreach (UICamera cam in mCameras)
			cam.eventReceiverMask = add ? (cam.eventReceiverMask | mask) : (cam.eventReceiverMask & ~mask);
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
/// The state of a button (src/UIButton.cs shows a sprite for each) and the widget on it.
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

	protected bool mInitDone;
	protected UIWidget mWidget;
	protected State mState;

	public State state
	{
		set { SetState(value, false); }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		mWidget = GetComponent<UIWidget>();
	}

	// UIButton overrides these two with its own handling
	protected virtual void OnEnable()
	{
	}

	protected virtual void OnPress(bool isPressed)
	{
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnDragOver()
	{
		SetState(State.Pressed, false);
	}

	protected virtual void OnDragOut()
	{
		SetState(State.Normal, false);
	}

	public virtual void SetState(State state, bool immediate)
	{
		if (!mInitDone) OnInit();
		mState = state;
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
/// The EventDelegate lists run on an object's events. Only a click arrives here (there is no
/// input to press, hold or drag with), and it runs onClick.
/// </summary>
public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onHoverOut = new List<EventDelegate>();
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onHold = new List<EventDelegate>();
	public List<EventDelegate> onDragStart = new List<EventDelegate>();
	public List<EventDelegate> onDrag = new List<EventDelegate>();
	public List<EventDelegate> onDragEnd = new List<EventDelegate>();

	void OnClick()
	{
		EventDelegate.Execute(onClick);
	}
}

// Stands in for NGUI (a Unity UI library no registry serves): the layout and value components.
// UIGrid puts its active children in a row of cells; UIScrollView measures its content (a panel
// here clips nothing, so nothing needs scrolling); UICenterOnChild moves the panel so the child
// nearest the view's centre sits on it; UISlider and UIScrollBar hold a 0..1 value and run
// onChange when it changes; UIInput holds typed text; UITextList keeps chat lines on a label.
// There is no input: nothing is dragged or typed.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	// No scene sets a cell size here, yet the code lays children out with it (the terms list,
	// the event rewards): a cell of 100 keeps them apart.
	public float cellWidth = 100f;
	public float cellHeight = 100f;

	/// <summary>
	/// Lays the children out on the next update.
	/// </summary>
	public bool repositionNow;

	/// <summary>
	/// Asks for the slots' appearing animation on the next layout (a look, not a position).
	/// </summary>
	public bool NeedShowAni;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (!repositionNow) return;
		repositionNow = false;
		Reposition();
	}

	/// <summary>
	/// Puts the active children one cell apart, left to right from the grid's origin, in child
	/// order.
	/// </summary>
	public void Reposition()
	{
		int cell = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(cellWidth * cell, 0f, child.localPosition.z);
			cell++;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public enum DragEffect
	{
		MomentumAndSpring,
	}

	public Movement movement;
	public DragEffect dragEffect;
	public System.Action onDragStarted;
	public System.Action onDragFinished;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	/// <summary>
	/// Never true: there is no input to drag with.
	/// </summary>
	public bool isDragging
	{
		get { return false; }
	}

	/// <summary>
	/// The rectangles of all active widgets below the view, in the view's space.
	/// </summary>
	public Bounds bounds
	{
		get { return NGUITools.CalculateRelativeWidgetBounds(transform, transform); }
	}

	/// <summary>
	/// False: with no clip region all of the content shows.
	/// </summary>
	public bool shouldMoveHorizontally
	{
		get { return false; }
	}

	public bool shouldMoveVertically
	{
		get { return false; }
	}

	/// <summary>
	/// Would show the part of the content at the amounts; all of it shows already.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
	}

	public void ResetPosition()
	{
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public System.Action<GameObject> onCenter;

	void OnEnable()
	{
		Recenter();
	}

	/// <summary>
	/// Moves the panel so the active child nearest the view's centre (the panel's origin moved by
	/// its clip offset) sits on it, the clip offset the other way, and reports that child.
	/// </summary>
	void Recenter()
	{
		UIPanel panel = GetComponentInParent<UIPanel>();
		if (panel == null) return;
		Transform pt = panel.transform;
		Vector3 centre = new Vector3(panel.clipOffset.x, panel.clipOffset.y, 0f);

		Transform closest = null;
		float min = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeInHierarchy) continue;
			float d = (pt.InverseTransformPoint(child.position) - centre).sqrMagnitude;
			if (d < min)
			{
				min = d;
				closest = child;
			}
		}
		if (closest == null) return;

		Vector3 offset = pt.InverseTransformPoint(closest.position) - centre;
		UIScrollView view = panel.GetComponent<UIScrollView>();
		if (view != null && view.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		if (view != null && view.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		pt.localPosition -= new Vector3(offset.x, offset.y, 0f);
		panel.clipOffset += new Vector2(offset.x, offset.y);

		if (onCenter != null) onCenter(closest.gameObject);
	}
}

/// <summary>
/// Marks an object that can be dragged and dropped; with no input nothing is.
/// </summary>
public class UIDragDropItem : MonoBehaviour
{
}

/// <summary>
/// A 0..1 value (a gauge or a bar) that runs onChange when it changes.
/// </summary>
public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue;

	public float value
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mValue == value) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIScrollBar : UISlider
{
}

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// Most characters the text may hold; 0 is no limit.
	/// </summary>
	public int characterLimit;

	/// <summary>
	/// Whether the field has the keyboard focus.
	/// </summary>
	public bool isSelected;

	// an untouched field reads as empty text
	string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			mValue = value;
		}
	}
}

/// <summary>
/// A chat log: the lines said, "nickname : text" one a line, shown on a label.
/// </summary>
public class UITextList : MonoBehaviour
{
	public UILabel textLabel;

	List<string> mLines = new List<string>();

	/// <summary>
	/// Adds a line said by the user; rebuild shows it at once.
	/// </summary>
	public void Add(long userID, string nickname, string text, System.Enum type, bool rebuild)
	{
		mLines.Add(nickname + " : " + text);
		if (rebuild) Rebuild();
	}

	public void Rebuild()
	{
		if (textLabel != null) textLabel.SetText(string.Join("\n", mLines));
	}
}

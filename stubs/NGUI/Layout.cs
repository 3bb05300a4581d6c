// Stands in for NGUI (a Unity UI library no registry serves): the layout and value components.
// UIGrid places its active children in cells; UIScrollView measures its content and moves its
// panel (shifting the clip region the other way) to show a part of it; UICenterOnChild springs
// the panel to the child nearest the clip centre; UIScrollBar and UISlider hold a 0..1 value and
// run onChange when it changes; UIInput holds typed text; UITextList keeps chat paragraphs on a
// label. There is no input: nothing is dragged or typed.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Cells in a row (or column when vertical) before the next one starts; 0 is no limit.
	/// </summary>
	public int maxPerLine = 0;
	public bool hideInactive = true;

	/// <summary>
	/// Lays the children out on the next update.
	/// </summary>
	public bool repositionNow = false;

	/// <summary>
	/// Asks for the slots' appearing animation on the next layout (a look, not a position).
	/// </summary>
	public bool NeedShowAni = false;

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// Puts the children in cells from the grid's origin: right then down when horizontal, down
	/// then right when vertical; in child order, or by name when sorted alphabetically.
	/// </summary>
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		Transform t = transform;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf) list.Add(child);
		}
		if (sorting == Sorting.Alphabetic)
		{
			// stable, so equal names keep child order
			List<Transform> sorted = new List<Transform>(list);
			list.Clear();
			foreach (Transform c in sorted)
			{
				int at = list.Count;
				while (at > 0 && string.CompareOrdinal(list[at - 1].name, c.name) > 0) at--;
				list.Insert(at, c);
			}
		}

		int x = 0, y = 0;
		for (int i = 0; i < list.Count; i++)
		{
			Transform c = list[i];
			float z = c.localPosition.z;
			c.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z)
				: new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				y++;
			}
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public delegate void OnDragNotification();

	public Movement movement = Movement.Horizontal;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	UIPanel mPanel;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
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

	bool clipped
	{
		get { return panel != null && panel.baseClipRegion.z > 0f && panel.baseClipRegion.w > 0f; }
	}

	public bool shouldMoveHorizontally
	{
		get { return clipped && bounds.size.x > panel.baseClipRegion.z; }
	}

	public bool shouldMoveVertically
	{
		get { return clipped && bounds.size.y > panel.baseClipRegion.w; }
	}

	/// <summary>
	/// Shows the part of the content at the amounts: x 0 shows its left edge and 1 its right edge,
	/// y 0 its top and 1 its bottom; only along the view's movement.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		if (!clipped) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float left = clip.x - clip.z * 0.5f, right = clip.x + clip.z * 0.5f;
		float bottom = clip.y - clip.w * 0.5f, top = clip.y + clip.w * 0.5f;

		Vector3 move = Vector3.zero;
		if (movement != Movement.Vertical)
			move.x = Mathf.Lerp(left - b.min.x, right - b.max.x, x);
		if (movement != Movement.Horizontal)
			move.y = Mathf.Lerp(top - b.max.y, bottom - b.min.y, y);
		MoveRelative(move);
	}

	/// <summary>
	/// Shows the start of the content (its top-left).
	/// </summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, false);
	}

	void MoveRelative(Vector3 move)
	{
		transform.localPosition += move;
		panel.clipOffset -= new Vector2(move.x, move.y);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public OnCenterCallback onCenter;
	public float springStrength = 8f;

	void OnEnable()
	{
		Recenter();
	}

	/// <summary>
	/// Springs the panel so the active child nearest the clip centre sits on it.
	/// </summary>
	public void Recenter()
	{
		UIPanel panel = GetComponentInParent<UIPanel>();
		if (panel == null) return;
		Transform pt = panel.transform;
		Vector4 clip = panel.finalClipRegion;
		Vector3 centre = pt.TransformPoint(new Vector3(clip.x, clip.y, 0f));

		Transform closest = null;
		float min = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - centre).sqrMagnitude;
			if (d < min)
			{
				min = d;
				closest = t;
			}
		}
		if (closest == null) return;

		Vector3 offset = pt.InverseTransformPoint(closest.position) - new Vector3(clip.x, clip.y, 0f);
		UIScrollView view = panel.GetComponent<UIScrollView>();
		if (view != null && view.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
		if (view != null && view.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
		offset.z = 0f;

		SpringPanel sp = panel.GetComponent<SpringPanel>();
		if (sp == null) sp = panel.gameObject.AddComponent<SpringPanel>();
		sp.target = pt.localPosition - offset;
		sp.strength = springStrength;
		sp.enabled = true;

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
public class UIProgressBar : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIScrollBar : UIProgressBar
{
}

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// The label that shows the text.
	/// </summary>
	public UILabel label;

	/// <summary>
	/// Most characters the text may hold; 0 is no limit.
	/// </summary>
	public int characterLimit = 0;

	/// <summary>
	/// Whether the field has the keyboard focus.
	/// </summary>
	public bool isSelected;

	[SerializeField] string mValue = "";

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			mValue = value;
			if (label != null) label.SetText(value);
		}
	}
}

/// <summary>
/// A chat log: the newest paragraphs (up to paragraphHistory) shown on a label, one a line.
/// </summary>
public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int paragraphHistory = 100;

	class Paragraph
	{
		public long userID;
		public string nickname;
		public string text;
		public System.Enum type;
	}

	List<Paragraph> mParagraphs = new List<Paragraph>();

	/// <summary>
	/// Adds a line said by the user; rebuild shows it at once.
	/// </summary>
	public void Add(long userID, string nickname, string text, System.Enum type, bool rebuild)
	{
		Paragraph p = new Paragraph();
		p.userID = userID;
		p.nickname = nickname;
		p.text = text;
		p.type = type;
		mParagraphs.Add(p);
		while (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		if (rebuild) Rebuild();
	}

	public void Rebuild()
	{
		if (textLabel == null) return;
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < mParagraphs.Count; i++)
		{
			if (i > 0) sb.Append('\n');
			sb.Append(mParagraphs[i].nickname).Append(" : ").Append(mParagraphs[i].text);
		}
		textLabel.SetText(sb.ToString());
	}
}

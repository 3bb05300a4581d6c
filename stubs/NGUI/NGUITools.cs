// Stands in for NGUI (a Unity UI library no registry serves): NGUITools, helpers for objects in
// the UI tree.
using UnityEngine;

static public class NGUITools
{
	static string mClipboard = "";

	/// <summary>
	/// The text copied by the game (kept in memory: this host has no system clipboard).
	/// </summary>
	static public string clipboard
	{
		get { return mClipboard; }
		set { mClipboard = value ?? ""; }
	}

	static public Vector2 screenSize
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}

	static public bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// Marks an object changed for the editor; at run time there is nothing to save.
	/// </summary>
	static public void SetDirty(Object obj)
	{
	}

	/// <summary>
	/// A copy of the prefab under the parent, at the parent's origin, on its layer.
	/// </summary>
	static public GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	static public void DestroyChildren(this Transform t)
	{
		while (t.childCount > 0)
		{
			Transform child = t.GetChild(0);
			child.parent = null;
			Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Gives the object a box collider fitted to its widgets.
	/// </summary>
	static public void AddWidgetCollider(GameObject go)
	{
		if (go == null) return;
		if (go.GetComponent<BoxCollider>() == null) go.AddComponent<BoxCollider>();
		UpdateWidgetCollider(go);
	}

	/// <summary>
	/// Fits the object's box collider to the rectangle of its widget, or of the widgets below it.
	/// </summary>
	static public void UpdateWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) return;
		Bounds b = CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.center = new Vector3(b.center.x, b.center.y, box.center.z);
		box.size = new Vector3(b.size.x, b.size.y, box.size.z);
	}

	/// <summary>
	/// The rectangles of the active widgets on and below content, in relativeTo's space.
	/// </summary>
	static internal Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		Bounds b = new Bounds();
		bool any = false;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			Rect r = w.localRect;
			Vector3[] corners = { new Vector3(r.xMin, r.yMin), new Vector3(r.xMax, r.yMax) };
			foreach (Vector3 corner in corners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
				if (!any)
				{
					b = new Bounds(p, Vector3.zero);
					any = true;
				}
				else b.Encapsulate(p);
			}
		}
		return b;
	}
}

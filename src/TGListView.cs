using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scrolling list filled by its window: OnGetItemCount gives the number of rows and
/// OnUpdateItem fills row i. Rows are copies of the hidden template m_pfItem, made direct children
/// of the scroll view m_scItemList (windows walk them there), and are kept and reused: a refresh
/// with fewer rows hides the rest rather than destroying them. A UIGrid on the scroll view lays
/// the rows out.
/// </summary>
public class TGListView : MonoBehaviour
{
	public GameObject m_pfItem;
	public UIScrollView m_scItemList;

	public Func<int> OnGetItemCount;
	public Action<int, GameObject> OnUpdateItem;

	private List<GameObject> m_Rows = new List<GameObject>();
	private GameObject m_RowTemplate;
	private int m_RowCount = 0;
	private bool m_ForceScroll = false;

	/// <summary>
	/// Rebuilds the rows for the current count and scrolls back to the start.
	/// </summary>
	public void Reset()
	{
		Refresh();
		m_scItemList.ResetPosition();
	}

	/// <summary>
	/// Rebuilds the rows for the current count and keeps the scroll position.
	/// </summary>
	public void Refresh()
	{
		m_RowCount = (OnGetItemCount != null) ? OnGetItemCount() : 0;
		// Rows made from another template (a window may swap m_pfItem) are not reused.
		if (m_RowTemplate != m_pfItem)
		{
			for (int i = 0; i < m_Rows.Count; ++i)
			{
				Destroy(m_Rows[i]);
			}
			m_Rows.Clear();
			m_RowTemplate = m_pfItem;
		}
		while (m_Rows.Count < m_RowCount)
		{
			GameObject Row = Instantiate(m_pfItem);
			Row.name = m_pfItem.name + "_" + m_Rows.Count;
			Row.transform.parent = m_scItemList.transform;
			Row.transform.localScale = Vector3.one;
			m_Rows.Add(Row);
		}
		for (int i = 0; i < m_Rows.Count; ++i)
		{
			m_Rows[i].SetActive(i < m_RowCount);
		}
		RefreshItems();

		UIGrid Grid = m_scItemList.GetComponent<UIGrid>();
		if (Grid != null)
		{
			Grid.Reposition();
		}
		if (!m_ForceScroll)
		{
			m_scItemList.enabled = (m_scItemList.movement == UIScrollView.Movement.Horizontal) ? m_scItemList.shouldMoveHorizontally : m_scItemList.shouldMoveVertically;
		}
	}

	/// <summary>
	/// Fills the shown rows again without changing their number.
	/// </summary>
	public void RefreshItems()
	{
		if (OnUpdateItem == null)
		{
			return;
		}
		for (int i = 0; i < m_RowCount; ++i)
		{
			OnUpdateItem(i, m_Rows[i]);
		}
	}

	/// <summary>
	/// True keeps the list draggable even when its rows fit; false lets the next refresh decide.
	/// </summary>
	public void ForceScrollEnabled(bool InEnabled)
	{
		m_ForceScroll = InEnabled;
		if (InEnabled)
		{
			m_scItemList.enabled = true;
		}
	}

	/// <summary>
	/// Shows or hides the scroll arrows under the list.
	/// </summary>
	public void ArrowRootActive(bool InActive)
	{
		GameObject ArrowTop = TGUtil.GetChild(transform, "ArrowRootLeftUp");
		GameObject ArrowBottom = TGUtil.GetChild(transform, "ArrowRootRightDown");
		if (ArrowTop != null)
		{
			ArrowTop.SetActive(InActive);
		}
		if (ArrowBottom != null)
		{
			ArrowBottom.SetActive(InActive);
		}
	}
}

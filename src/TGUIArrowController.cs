/*
 * Shows and hides two arrow children that signal more content in a UIScrollView. SetInit finds the
 * scroll view and arrows, hides both arrows and hooks drag start and finish to ScrollState. Update
 * notices when the scroll view becomes active and calls SetReposition. When content overflows,
 * SetReposition runs ResetPosition, which scrolls near the start and shows only the bottom arrow.
 * While a drag is in progress, OnUpdateArrow hides the arrow on whichever side has reached its
 * limit.
 */
using UnityEngine;
using System.Collections;

public class TGUIArrowController : MonoBehaviour
{
	public UIScrollView ScrollView;

	private GameObject arrowTop;
	private GameObject arrowBottom;

	/// <summary>
	/// True between onDragStarted and onDragFinished; gates per-frame arrow updates in Update.
	/// </summary>
	private bool ScrollState = false;
	/// <summary>
	/// Cleared whenever the scroll view is inactive, so the next activation repositions again.
	/// </summary>
	private bool ScrollActive = false;

	private void Awake()
	{
		SetInit();
	}

	public void SetScrollView(UIScrollView newScrollView)
	{
		ScrollView = newScrollView;
		SetInit();
		SetReposition();
	}

	public void SetInit()
	{
		// A preassigned ScrollView takes priority over the first one found among the children.
		if(ScrollView == null)
		{
			ScrollView = gameObject.GetComponentInChildren<UIScrollView>();
		}

		ScrollView.dragEffect = UIScrollView.DragEffect.MomentumAndSpring;

		arrowTop = TGUtil.GetChild(transform, "ArrowRootLeftUp");
		arrowBottom = TGUtil.GetChild(transform, "ArrowRootRightDown");
		arrowTop.SetActive(false);
		arrowBottom.SetActive(false);

		ScrollView.onDragStarted += () => {ScrollState = true;};	// "delegate(){}"대신 람다식 사용함.
		ScrollView.onDragFinished += () => {ScrollState = false;};
	}

	/// <summary>
	/// Only Horizontal and Vertical movement are handled; other movement modes leave the arrows
	/// unchanged.
	/// </summary>
	void SetReposition()
	{
		if (ScrollView.movement == UIScrollView.Movement.Horizontal)
		{
			if (ScrollView.shouldMoveHorizontally)
			{
				StartCoroutine("ResetPosition");
			}
			else
			{
				arrowTop.SetActive(false);
				arrowBottom.SetActive(false);
			}
		}
		else if (ScrollView.movement == UIScrollView.Movement.Vertical)
		{
			if (ScrollView.shouldMoveVertically)
			{
				StartCoroutine("ResetPosition");
			}
			else
			{
				arrowTop.SetActive(false);
				arrowBottom.SetActive(false);
			}
		}
	}

	IEnumerator ResetPosition()
	{
		yield return TGUtil.WaitForEndOfFrame;
		
		// A drag amount of 0.001 on both axes places the content almost at its start, which is why
		// only the bottom arrow is shown afterwards.
		ScrollView.SetDragAmount(0.001f, 0.001f, false);
		
		// Keeps overriding the arrows while the user drags during the reset.
		while (ScrollView.isDragging)
		{
			arrowTop.SetActive(false);
			arrowBottom.SetActive(true);
			
			yield return null;
		}

		yield return TGUtil.WaitForEndOfFrame;
		
		arrowTop.SetActive(false);
		arrowBottom.SetActive(true);
	}

	// Update is called once per frame
	void Update() 
	{
		if (ScrollView != null)
		{
			if (ScrollView.gameObject.activeSelf == false || 
			    ScrollView.gameObject.activeInHierarchy == false)
			{
				ScrollActive = false;
				return;
			}

			if (ScrollActive == false)
			{
				ScrollActive = true;
				SetReposition();
			}
		}

		if (ScrollState)
		{
			OnUpdateArrow();
		}
	}

	public void OnUpdateArrow()
	{
		// A positive y offset (negative x offset when horizontal) hides the top arrow, the
		// opposite sign the bottom arrow; zero shows both.
		Vector3 constraint = ScrollView.panel.CalculateConstrainOffset((Vector2) ScrollView.bounds.min, (Vector2) ScrollView.bounds.max);
		// Horizontal offsets are negated so that one sign means the same side for both
		// orientations.
		float offset = (ScrollView.movement == UIScrollView.Movement.Horizontal) ? -constraint.x : constraint.y;

		if (offset > 0) 
		{
			arrowTop.SetActive (false);
		}
		else if (offset < 0) 
		{
			arrowBottom.SetActive (false);
		}
		else
		{
			arrowTop.SetActive (true);
			arrowBottom.SetActive (true);
		}
	}
}

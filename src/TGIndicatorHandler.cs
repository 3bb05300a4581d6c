/*
 * Gives a scene object one shared indicator marker. The first CreateIndicator asks the event
 * manager to build the marker, and later calls add their element to it and fire the update
 * callback. DestroyIndicator removes an element and forgets the marker once it has none left.
 * Destroying this object destroys the marker too.
 */
using UnityEngine;

/// <summary>
/// 인디케이터 오브젝트.
/// </summary>
public class TGIndicatorHandler : MonoBehaviour 
{
	[System.NonSerialized] 
	[HideInInspector] 
	public GameObject EventMark = null;

	public virtual void OnDestroy()
	{
		ReleaseRelObject();
	}

	public virtual void ReleaseRelObject()
	{
		if (EventMark)
			Destroy(EventMark);
		EventMark = null;
	}

	public void ShowIndicator()
	{
		if(EventMark)
			EventMark.SetActive(true);
	}

	public void HideIndicator()
	{
		if(EventMark)
			EventMark.SetActive(false);
	}

	public virtual void CreateIndicator(TGEventElementIndicator Indicator)
	{
		if(EventMark == null)
		{
			EventMark = TGEventManager.Instance.ReqCreateIndicator(Indicator, this);
		}
		else
		{
			EventMark.GetComponent<TGIndicatorObject>().AddIndicatorElement(Indicator);
			if (TGEventManager.OnIndicatorObjectUpdated != null)
				TGEventManager.OnIndicatorObjectUpdated();
		}
	}

	public virtual void DestroyIndicator(TGEventElementIndicator Indicator)
	{
		if (EventMark)
		{
			TGIndicatorObject IndicatorObj = EventMark.GetComponent<TGIndicatorObject>();
			IndicatorObj.RemoveIndicatorElement(Indicator);
			if (IndicatorObj.RelEventElements.Count == 0)
			{
				EventMark = null;
			}
		}
	}
}

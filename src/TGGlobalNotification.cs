/*
 * Shows short on-screen messages as labels that NGUI builds under a parent panel. A message flips
 * in over one second, then rises at Speed while fading until LifeTime. Newest messages sit first
 * in the list and lowest on screen; realignment pushes older ones up so they do not overlap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TGGlobalNotification : MonoBehaviour 
{
    /// <summary>
    /// A weak reference, so the static accessor does not keep a destroyed component alive.
    /// </summary>
    private static System.WeakReference s_Instance = new System.WeakReference(null);
	public class Notification
	{
		public float YPos = 0;
		public float ProcessedTime = 0;
		public UILabel label = null;
	}
	public UIFont font = null;
	public UIPanel ParentPanel = null;
	public float Speed = 100.0f;
	public float LifeTime = 3.0f;
	public float Notigab = 50f  ;
	public List<Notification> Notifications = new List<Notification>();

	void Awake()
	{
        s_Instance.Target = this;
	}

	public void AddNotification( string message, Color color )
	{
		Notification notification = new Notification();
		// The count only makes names distinct while messages live; names can repeat after
		// removals.
		GameObject nodeObj = new GameObject("NotiRoot" + Notifications.Count, typeof(UILabel));
		nodeObj.layer = TGGlobal.TDUILayer;
		nodeObj.transform.parent = ParentPanel.transform;
		nodeObj.transform.localPosition = Vector3.zero;
		nodeObj.transform.localScale = Vector3.one;
		notification.label = nodeObj.GetComponent<UILabel>();
		notification.label.text = message;
		notification.label.color = color;
		notification.label.fontStyle = UnityEngine.FontStyle.Normal;
		notification.label.ambigiousFont = font;
		notification.label.applyGradient = true;
		notification.label.fontSize = 30;
		notification.label.width = (int)TGGlobal.DefaultScreenWidth;
		notification.label.effectStyle = UILabel.Effect.Outline;

		// Inserting at index 0 keeps the newest message first, which realignment relies on to
		// stack older ones above it.
		Notifications.Insert( 0, notification );
        RealignNotifications();

		StartCoroutine( StartNotification( notification ) );
	}

    /// <summary>
    /// Walks from newest to oldest, raising each label to at least 30 units per list position and
    /// never lowering one already higher. With three messages, the minimum heights are 0, 30 and
    /// 60.
    /// </summary>
    public void RealignNotifications()
    {
        float residue = 0;
        foreach (Notification item in Notifications)
        {
            if (item.label.transform.localPosition.y < residue)
                item.label.transform.localPosition = new Vector3(0, residue, 0);
            residue += 30;
        }
    }
	/// <summary>
	/// The flip-in takes one second, so the fade lasts LifeTime - 1 and the rise loop starts at 1.
	/// If LifeTime is 1 or less, the loop does not run and the label is destroyed right after the
	/// flip.
	/// </summary>
	IEnumerator StartNotification( Notification noti )
	{
		float processedTime = 0.0f;
		noti.label.gameObject.transform.localRotation = Quaternion.Euler(0, 90, 0);
		AnimationCurve _animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		TweenRotation t = TweenRotation.Begin(noti.label.gameObject, 1.0f, Quaternion.Euler(0, 0, 0));
		t.animationCurve = _animationCurve;
		yield return TGUtil.GetWaitForSeconds(1f);
		processedTime = 1.0f;
		TweenAlpha trTween = TweenAlpha.Begin(noti.label.gameObject, LifeTime - 1f, 0);
		trTween.animationCurve = _animationCurve;
		while (processedTime < LifeTime)
		{
            noti.label.transform.localPosition = new Vector3(0, noti.label.transform.localPosition.y + Speed * Time.deltaTime, 0);
			processedTime += Time.deltaTime;
			yield return TGUtil.WaitForEndOfFrame;
		}
		// The label is destroyed before the entry leaves the list, so realignment during this
		// frame never sees a removed entry.
		Destroy( noti.label.gameObject );
		Notifications.Remove( noti );
		yield break;
	}

	#region accessors
    /// <summary>
    /// Null if no instance has woken yet or the previous one has been collected.
    /// </summary>
    public static TGGlobalNotification Instance
    {
        get
        {
            return s_Instance.Target as TGGlobalNotification;
        }
    }
	#endregion
}

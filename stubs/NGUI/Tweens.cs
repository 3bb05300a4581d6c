// Stands in for NGUI (a Unity UI library no registry serves): the tweens. A UITweener moves a
// value from where it was at Begin to the end given there over its duration, after its delay,
// shaped by its method and (when one is given) its animation curve. A one-way tween ends on the
// end value, disables itself and runs its onFinished delegates; a ping-pong one goes back and
// forth until it is disabled. SpringPosition eases a position toward a target.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
	}

	public enum Style
	{
		Once,
		PingPong,
	}

	public Method method;
	public Style style;
	public AnimationCurve animationCurve;

	/// <summary>
	/// Runs on real time; the callers that want the game's time scale clear it.
	/// </summary>
	public bool ignoreTimeScale = true;

	public float delay;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	/// <summary>
	/// Runs the tween each frame; cleared, its owner calls UpdateFunction itself.
	/// </summary>
	public bool UseUpdateFunction = true;

	float mDuration;
	float mElapsed;

	void Update()
	{
		if (UseUpdateFunction) UpdateFunction();
	}

	/// <summary>
	/// Moves the tween on by one frame's time.
	/// </summary>
	public void UpdateFunction()
	{
		mElapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float t = mElapsed - delay;
		if (t < 0f) return;
		float laps = mDuration > 0f ? t / mDuration : 1f;
		if (style == Style.PingPong)
		{
			// even laps go forth, odd laps come back
			float lap = laps % 2f;
			Apply(lap <= 1f ? lap : 2f - lap);
		}
		else if (laps < 1f) Apply(laps);
		else Finish();
	}

	void Apply(float t)
	{
		switch (method)
		{
			case Method.EaseIn: t = t * t; break;
			case Method.EaseOut: t = t * (2f - t); break;
			case Method.EaseInOut: t = t * t * (3f - 2f * t); break;
			// hops of growing height, the last one up to 1
			case Method.BounceIn: t = Mathf.Abs(Mathf.Sin(t * 2.5f * Mathf.PI)) * t; break;
		}
		if (animationCurve != null) t = animationCurve.Evaluate(t);
		OnUpdate(t);
	}

	void Finish()
	{
		Apply(1f);
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	/// <summary>
	/// Sets the value at t: 0 is where the tween began, 1 its end.
	/// </summary>
	protected abstract void OnUpdate(float t);

	/// <summary>
	/// The tween of type T on the object (added when missing), restarted one way over the duration.
	/// </summary>
	static protected T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mDuration = duration;
		comp.mElapsed = 0f;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}

	/// <summary>
	/// A tween of no duration shows its end at once (callers snap a value with one); it finishes
	/// on its next update, so delegates added after Begin still run.
	/// </summary>
	protected void EndAtOnce()
	{
		if (mDuration <= 0f) Apply(1f);
	}
}

/// <summary>
/// Fades the alpha of the UIRect on the object, or else the first one below it.
/// </summary>
public class TweenAlpha : UITweener
{
	public float from;
	public float to;

	UIRect Target()
	{
		UIRect rect = GetComponent<UIRect>();
		return rect != null ? rect : GetComponentInChildren<UIRect>();
	}

	protected override void OnUpdate(float t)
	{
		UIRect rect = Target();
		if (rect != null) rect.alpha = from + (to - from) * t;
	}

	static public TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		UIRect rect = comp.Target();
		comp.from = rect != null ? rect.alpha : alpha;
		comp.to = alpha;
		comp.EndAtOnce();
		return comp;
	}
}

/// <summary>
/// Tints the UIWidget on the object, or else the first one below it.
/// </summary>
public class TweenColor : UITweener
{
	Color mStart;
	Color mEnd;

	UIWidget Target()
	{
		UIWidget widget = GetComponent<UIWidget>();
		return widget != null ? widget : GetComponentInChildren<UIWidget>();
	}

	protected override void OnUpdate(float t)
	{
		UIWidget widget = Target();
		if (widget != null) widget.color = Color.Lerp(mStart, mEnd, t);
	}

	static public TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		UIWidget widget = comp.Target();
		comp.mStart = widget != null ? widget.color : color;
		comp.mEnd = color;
		comp.EndAtOnce();
		return comp;
	}

	static public TweenColor Begin(GameObject go, float duration, Color color, bool ignoreTimeScale)
	{
		TweenColor comp = Begin(go, duration, color);
		comp.ignoreTimeScale = ignoreTimeScale;
		return comp;
	}
}

/// <summary>
/// Moves the object, in its parent's space or, with worldSpace, in the world.
/// </summary>
public class TweenPosition : UITweener
{
	bool mWorld;
	Vector3 mStart;
	Vector3 mEnd;

	/// <summary>
	/// Switching keeps the start where it is (carried into the other space); the end is taken as
	/// given in the new space.
	/// </summary>
	public bool worldSpace
	{
		get { return mWorld; }
		set
		{
			if (mWorld == value) return;
			mWorld = value;
			Transform parent = transform.parent;
			if (parent != null) mStart = value ? parent.TransformPoint(mStart) : parent.InverseTransformPoint(mStart);
		}
	}

	protected override void OnUpdate(float t)
	{
		Vector3 pos = mStart + (mEnd - mStart) * t;
		if (mWorld) transform.position = pos;
		else transform.localPosition = pos;
	}

	/// <summary>
	/// Moves to the position in the space the tween is set to (its parent's on a new one).
	/// </summary>
	static public TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = go.GetComponent<TweenPosition>();
		return Begin(go, duration, pos, comp != null && comp.mWorld);
	}

	static public TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.mWorld = worldSpace;
		comp.mStart = worldSpace ? go.transform.position : go.transform.localPosition;
		comp.mEnd = pos;
		comp.EndAtOnce();
		return comp;
	}
}

/// <summary>
/// Turns the object in its parent's space: each Euler angle on its own, or with quaternionLerp
/// along the shortest arc.
/// </summary>
public class TweenRotation : UITweener
{
	public bool quaternionLerp;

	Quaternion mStart;
	Quaternion mEnd;

	protected override void OnUpdate(float t)
	{
		if (quaternionLerp)
		{
			transform.localRotation = Quaternion.Slerp(mStart, mEnd, t);
			return;
		}
		Vector3 a = mStart.eulerAngles;
		Vector3 b = mEnd.eulerAngles;
		transform.localRotation = Quaternion.Euler(a + (b - a) * t);
	}

	static public TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.mStart = go.transform.localRotation;
		comp.mEnd = rot;
		comp.EndAtOnce();
		return comp;
	}
}

public class TweenScale : UITweener
{
	Vector3 mStart;
	Vector3 mEnd;

	protected override void OnUpdate(float t)
	{
		transform.localScale = mStart + (mEnd - mStart) * t;
	}

	static public TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.mStart = go.transform.localScale;
		comp.mEnd = scale;
		comp.EndAtOnce();
		return comp;
	}
}

/// <summary>
/// A widget's width or height tween, which comes with its sizes in a prefab: the code only turns
/// it on and off, and no prefab here has one, so it changes nothing.
/// </summary>
public class TweenWidth : UITweener
{
	protected override void OnUpdate(float t)
	{
	}
}

public class TweenHeight : UITweener
{
	protected override void OnUpdate(float t)
	{
	}
}

/// <summary>
/// Eases the object's local position toward a target, faster the higher the strength, and stops
/// on it.
/// </summary>
public class SpringPosition : MonoBehaviour
{
	public System.Action onFinished;

	Vector3 mTarget;
	float mStrength;

	void Update()
	{
		Vector3 pos = Vector3.Lerp(transform.localPosition, mTarget, 1f - Mathf.Exp(-mStrength * Time.deltaTime));
		if ((pos - mTarget).sqrMagnitude > 0.0001f)
		{
			transform.localPosition = pos;
			return;
		}
		transform.localPosition = mTarget;
		enabled = false;
		if (onFinished != null) onFinished();
	}

	static public SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.mTarget = pos;
		sp.mStrength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

/// <summary>
/// A panel's spring toward a child; UICenterOnChild centres at once here, so none runs.
/// </summary>
public class SpringPanel : MonoBehaviour
{
}

// Stands in for NGUI (a Unity UI library no registry serves): the tweens. A UITweener advances a
// factor from 0 to 1 over its duration each frame (after its delay, in real or scaled time),
// shapes it by its method and animation curve, and applies the value between from and to; when a
// one-shot tween ends it holds the end value, disables itself and runs its onFinished delegates.
// SpringPosition and SpringPanel ease a position toward a target.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	/// <summary>
	/// The tween whose onFinished delegates are running.
	/// </summary>
	static public UITweener current;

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
		Loop,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	/// <summary>
	/// When cleared, the tween no longer advances by itself; its owner calls UpdateFunction.
	/// </summary>
	public bool UseUpdateFunction = true;

	bool mStarted = false;
	float mStartTime = 0f;
	float mFactor = 0f;
	float mDirection = 1f;

	void Update()
	{
		if (UseUpdateFunction) UpdateFunction();
	}

	/// <summary>
	/// Advances the tween by one frame's time.
	/// </summary>
	public void UpdateFunction()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float time = ignoreTimeScale ? Time.unscaledTime : Time.time;

		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		float amountPerDelta = duration > 0f ? 1f / duration : 1000f;
		mFactor += amountPerDelta * mDirection * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mDirection = -1f;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mDirection = 1f;
			}
		}

		if (style == Style.Once && (duration <= 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;

			UITweener before = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = before;
		}
		else Sample(mFactor, false);
	}

	/// <summary>
	/// Applies the value at the factor, shaped by the method and the animation curve.
	/// </summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn: val = 1f - Mathf.Cos(val * Mathf.PI * 0.5f); break;
			case Method.EaseOut: val = Mathf.Sin(val * Mathf.PI * 0.5f); break;
			case Method.EaseInOut: val = 0.5f - 0.5f * Mathf.Cos(val * Mathf.PI); break;
			case Method.BounceIn: val = 1f - BounceOut(1f - val); break;
		}
		if (animationCurve != null) val = animationCurve.Evaluate(val);
		OnUpdate(val, isFinished);
	}

	/// <summary>
	/// Rises to 1 in four arcs of falling height, each landing on 1.
	/// </summary>
	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>
	/// The tween of type T on the object (added when missing), set to play once from the start
	/// over the duration. A duration of 0 shows the end value at once.
	/// </summary>
	static public T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.enabled = true;
		return comp;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;

	UIRect cachedRect
	{
		get
		{
			if (mRect == null)
			{
				mRect = GetComponent<UIRect>();
				if (mRect == null) mRect = GetComponentInChildren<UIRect>();
			}
			return mRect;
		}
	}

	public float value
	{
		get { return cachedRect != null ? cachedRect.alpha : 1f; }
		set { if (cachedRect != null) cachedRect.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.Lerp(from, to, factor);
	}

	static public TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		if (duration <= 0f) comp.Sample(1f, true);
		return comp;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	UIWidget mWidget;

	UIWidget cachedWidget
	{
		get
		{
			if (mWidget == null)
			{
				mWidget = GetComponent<UIWidget>();
				if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>();
			}
			return mWidget;
		}
	}

	public Color value
	{
		get { return cachedWidget != null ? cachedWidget.color : Color.white; }
		set { if (cachedWidget != null) cachedWidget.color = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Color.Lerp(from, to, factor);
	}

	static public TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		if (duration <= 0f) comp.Sample(1f, true);
		return comp;
	}

	/// <summary>
	/// As Begin, running in real time when ignoreTimeScale is set and in game time otherwise.
	/// </summary>
	static public TweenColor Begin(GameObject go, float duration, Color color, bool ignoreTimeScale)
	{
		TweenColor comp = Begin(go, duration, color);
		comp.ignoreTimeScale = ignoreTimeScale;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	bool mWorldSpace = false;

	/// <summary>
	/// Tweens the world position instead of the local one. Switching keeps the start point where
	/// it is (from is carried into the other space); to is taken as given in the new space.
	/// </summary>
	public bool worldSpace
	{
		get { return mWorldSpace; }
		set
		{
			if (mWorldSpace == value) return;
			mWorldSpace = value;
			Transform parent = transform.parent;
			if (parent != null) from = value ? parent.TransformPoint(from) : parent.InverseTransformPoint(from);
		}
	}

	public Vector3 value
	{
		get { return mWorldSpace ? transform.position : transform.localPosition; }
		set
		{
			if (mWorldSpace) transform.position = value;
			else transform.localPosition = value;
		}
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	/// <summary>
	/// Tweens to the position, in the space the tween is already set to (local on a new one).
	/// </summary>
	static public TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		if (duration <= 0f) comp.Sample(1f, true);
		return comp;
	}

	static public TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.mWorldSpace = worldSpace;
		return Begin(go, duration, pos);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	/// <summary>
	/// Turns along the shortest arc between the two rotations instead of lerping the angles.
	/// </summary>
	public bool quaternionLerp = false;

	public Quaternion value
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = quaternionLerp
			? Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor)
			: Quaternion.Euler(new Vector3(
				Mathf.Lerp(from.x, to.x, factor),
				Mathf.Lerp(from.y, to.y, factor),
				Mathf.Lerp(from.z, to.z, factor)));
	}

	static public TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		if (duration <= 0f) comp.Sample(1f, true);
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}

	static public TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		if (duration <= 0f) comp.Sample(1f, true);
		return comp;
	}
}

public class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.width = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}
}

public class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIWidget w = GetComponent<UIWidget>();
		if (w != null) w.height = Mathf.RoundToInt(from * (1f - factor) + to * factor);
	}
}

/// <summary>
/// Eases the object's position toward a target, faster the higher the strength, and stops on it.
/// </summary>
public class SpringPosition : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
	public bool ignoreTimeScale = false;
	public OnFinished onFinished;

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		Vector3 pos = worldSpace ? transform.position : transform.localPosition;
		pos = Vector3.Lerp(pos, target, 1f - Mathf.Exp(-strength * delta));
		bool done = (pos - target).sqrMagnitude < 0.0001f;
		if (done) pos = target;
		if (worldSpace) transform.position = pos;
		else transform.localPosition = pos;
		if (done)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	static public SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

/// <summary>
/// Eases a clipped panel toward a local position, moving its clip region the other way so the
/// visible area stays in place.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	void Update()
	{
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 before = transform.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.unscaledDeltaTime));
		bool done = (after - target).sqrMagnitude < 0.0001f;
		if (done) after = target;
		transform.localPosition = after;
		if (panel != null)
		{
			Vector3 moved = after - before;
			panel.clipOffset -= new Vector2(moved.x, moved.y);
		}
		if (done) enabled = false;
	}
}

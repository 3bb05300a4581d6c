// Stands in for NGUI (a Unity UI library no registry serves): EventDelegate, a callback held in
// the lists that buttons, triggers and tweens execute. It holds either a C# delegate or a target
// component with a method name, called by reflection with its parameters.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	/// <summary>
	/// One argument of a method called by name: the value passed to it.
	/// </summary>
	public class Parameter
	{
		public object value;

		public Parameter() { }

		public Parameter(object value)
		{
			this.value = value;
		}
	}

	const BindingFlags MethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	MonoBehaviour mTarget;
	string mMethodName;
	Parameter[] mParameters;
	Callback mCachedCallback;
	MethodInfo mMethod;

	/// <summary>
	/// Removed from its list after it has run once.
	/// </summary>
	public bool oneShot = false;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		mCachedCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		// The parameter slots follow the named method, so callers fill parameters[i] after
		// construction.
		if (target != null && !string.IsNullOrEmpty(methodName))
		{
			mMethod = FindMethod(target.GetType(), methodName);
			int count = mMethod != null ? mMethod.GetParameters().Length : 0;
			mParameters = new Parameter[count];
			for (int i = 0; i < count; i++) mParameters[i] = new Parameter();
		}
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set
		{
			mTarget = value;
			mMethod = null;
		}
	}

	public string methodName
	{
		get { return mMethodName; }
		set
		{
			mMethodName = value;
			mMethod = null;
		}
	}

	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null) mParameters = new Parameter[0];
			return mParameters;
		}
	}

	static MethodInfo FindMethod(Type type, string name)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			MethodInfo[] methods = t.GetMethods(MethodFlags | BindingFlags.DeclaredOnly);
			for (int i = 0; i < methods.Length; i++)
				if (methods[i].Name == name) return methods[i];
		}
		return null;
	}

	/// <summary>
	/// Runs the callback, or the target's method with the parameters. False when there is
	/// nothing to call.
	/// </summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		if (mMethod == null) mMethod = FindMethod(mTarget.GetType(), mMethodName);
		if (mMethod == null)
		{
			Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName);
			return false;
		}
		ParameterInfo[] infos = mMethod.GetParameters();
		object[] args = new object[infos.Length];
		for (int i = 0; i < infos.Length; i++)
		{
			object value = (mParameters != null && i < mParameters.Length && mParameters[i] != null) ? mParameters[i].value : null;
			args[i] = value ?? (infos[i].ParameterType.IsValueType ? Activator.CreateInstance(infos[i].ParameterType) : null);
		}
		try
		{
			mMethod.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	/// <summary>
	/// Runs the delegates of the list in order; one-shot ones are removed after they run. What a
	/// delegate adds to the list runs next time, what it removes does not run now.
	/// </summary>
	static public void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		EventDelegate[] snapshot = list.ToArray();
		for (int i = 0; i < snapshot.Length; i++)
		{
			EventDelegate del = snapshot[i];
			if (del == null || !list.Contains(del)) continue;
			del.Execute();
			if (del.oneShot) list.Remove(del);
		}
	}

	static public void Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return;
		list.Clear();
		if (callback != null) list.Add(new EventDelegate(callback));
	}

	static public void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		if (del != null) list.Add(del);
	}

	static public EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	static public EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null || callback == null) return null;
		for (int i = 0; i < list.Count; i++)
			if (list[i] != null && list[i].mCachedCallback == callback) return list[i];
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	static public void Add(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null || del == null) return;
		if (!list.Contains(del)) list.Add(del);
	}

	static public bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].mCachedCallback == callback)
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}

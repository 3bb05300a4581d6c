// Stands in for NGUI (a Unity UI library no registry serves): EventDelegate, a callback held in
// the lists that buttons, triggers and tweens run. It holds either a C# delegate or a target
// component with a method name, called by reflection with its parameters.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	/// <summary>
	/// One argument of a method called by name.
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

	Callback mCallback;
	MonoBehaviour mTarget;
	string mMethodName;
	Parameter[] mParameters;

	public EventDelegate() { }

	EventDelegate(Callback call)
	{
		mCallback = call;
	}

	/// <summary>
	/// Calls the target's method of that name. There is a parameter slot for each of the method's
	/// arguments, which callers fill after construction.
	/// </summary>
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		MethodInfo method = Method();
		int count = method != null ? method.GetParameters().Length : 0;
		mParameters = new Parameter[count];
		for (int i = 0; i < count; i++) mParameters[i] = new Parameter();
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
		set { mTarget = value; }
	}

	public string methodName
	{
		get { return mMethodName; }
		set { mMethodName = value; }
	}

	public Parameter[] parameters
	{
		get { return mParameters ?? new Parameter[0]; }
	}

	/// <summary>
	/// The target's method of that name, public or not, declared on its class or a base class.
	/// </summary>
	MethodInfo Method()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
			foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (method.Name == mMethodName) return method;
		return null;
	}

	/// <summary>
	/// Runs the callback, or the target's method with the parameters' values (a missing value is
	/// the argument type's default).
	/// </summary>
	void Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return;
		MethodInfo method = Method();
		if (method == null)
		{
			Debug.LogError("EventDelegate: " + mTarget.GetType() + " has no method " + mMethodName);
			return;
		}
		ParameterInfo[] infos = method.GetParameters();
		object[] args = new object[infos.Length];
		for (int i = 0; i < infos.Length; i++)
		{
			object value = (mParameters != null && i < mParameters.Length && mParameters[i] != null) ? mParameters[i].value : null;
			args[i] = value ?? (infos[i].ParameterType.IsValueType ? Activator.CreateInstance(infos[i].ParameterType) : null);
		}
		try
		{
			method.Invoke(mTarget, args);
		}
		catch (TargetInvocationException e)
		{
			System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}

	/// <summary>
	/// Runs the delegates of the list in order. What a delegate adds to the list runs next time,
	/// what it removes does not run now.
	/// </summary>
	static public void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate del in list.ToArray())
			if (del != null && list.Contains(del)) del.Execute();
	}

	/// <summary>
	/// Makes the callback the list's only delegate.
	/// </summary>
	static public void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		Add(list, callback);
	}

	/// <summary>
	/// Adds the callback unless the list already holds it.
	/// </summary>
	static public void Add(List<EventDelegate> list, Callback callback)
	{
		if (callback == null || list.Exists(d => d != null && d.mCallback == callback)) return;
		list.Add(new EventDelegate(callback));
	}
}

// Stands in for the Unity engine: what a coroutine may yield (Coroutine, WaitForSeconds, WaitForEndOfFrame, ...).
// EngineHost's frame loop resumes the coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int waitFrame;
		internal bool waitedAtEnd;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
		{
			this.owner = owner;
			this.root = root;
			this.methodName = methodName;
			stack.Push(root);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	// a piece of work finishing in the background (a scene load, a resource load, a web request)
	public class AsyncOperation : YieldInstruction
	{
		volatile bool m_IsDone;

		public bool isDone { get { return m_IsDone; } }

		internal void Finish() { m_IsDone = true; }
	}
}

// Stands in for the Unity engine: the player loop. EngineHost is the host side that the start program
// and the tests drive: one Frame runs pending Start calls, FixedUpdate, Update, coroutines, LateUpdate,
// end-of-frame coroutines, deferred destroys and a pending scene load, and advances Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static string ResourcesFolder { get; set; } = "Resources";
		public static string DataFolder { get; set; } = ".";
		public static event Action<string> SceneLoaded;

		[ThreadStatic] internal static GameObject constructingFor;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		static string pendingScene;
		static bool inEndOfFrame;
		static float fixedAccumulator;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		public static void RegisterScene(string name, Action setup) { scenes[name] = setup; }

		internal static void RequestScene(string name) { pendingScene = name; }

		public static void Frame(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			RunStarts();

			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				// Time.time and Time.deltaTime keep their frame values during these calls in this
				// stub, while Unity returns fixedTime and fixedDeltaTime inside FixedUpdate.
				foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started) Call(mb, "FixedUpdate");
				ResumeRoutines(typeof(WaitForFixedUpdate));
			}

			// The list is taken before the loop, as it is for FixedUpdate and LateUpdate, so a
			// behaviour that an earlier Update disables, or whose object it deactivates, still
			// gets its call this frame, while Unity skips it.
			foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started) Call(mb, "Update");
			RunInvokes();
			ResumeRoutines(null);
			foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started) Call(mb, "LateUpdate");

			inEndOfFrame = true;
			ResumeRoutines(typeof(WaitForEndOfFrame));
			inEndOfFrame = false;

			RunDestroys();
			if (pendingScene != null) LoadPendingScene();
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			startQueue.Clear();
			routines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			scenes.Clear();
			pendingScene = null;
			fixedAccumulator = 0f;
			Time.Reset();
			PlayerPrefs.Unload();
		}

		// ---- the tree ----

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.components.ToArray()) if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rootOnly = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in objects.ToArray())
			{
				if (go.m_Destroyed || go.name != parts[0] || (rootOnly && go.transform.parent != null)) continue;
				GameObject hit = parts.Length == 1 ? go : go.transform.Find(parts[1])?.gameObject;
				if (hit != null && hit.activeInHierarchy) return hit;
			}
			return null;
		}

		internal static object Construct(Type type, GameObject owner)
		{
			GameObject saved = constructingFor;
			constructingFor = owner;
			try { return Activator.CreateInstance(type, true); }
			finally { constructingFor = saved; }
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: " + type + " is not a component type");
				return null;
			}
			Component c = (Component)Construct(type, go);
			c.m_GameObject = go;
			go.components.Add(c);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(rc.type) == null) AddComponent(go, rc.type);
			if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
			return c;
		}

		// Awake once, OnEnable when enabled, Start before the first Update
		internal static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled) EnableBehaviour(mb);
		}

		internal static void EnableBehaviour(MonoBehaviour mb)
		{
			Call(mb, "OnEnable");
			if (!mb.started && !mb.startQueued)
			{
				mb.startQueued = true;
				startQueue.Add(mb);
			}
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
				if (nowActive)
				{
					if (go.activeInHierarchy) Wake(mb);
				}
				else if (mb.awoken)
				{
					if (mb.enabled) Call(mb, "OnDisable");
					StopAllRoutines(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.enabled) l.Add(mb);
			}
			return l;
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10 && startQueue.Count > 0; pass++)
			{
				MonoBehaviour[] batch = startQueue.ToArray();
				startQueue.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					if (mb.m_Destroyed) continue;
					if (!mb.isActiveAndEnabled) { startQueue.Add(mb); continue; }
					mb.startQueued = false;
					mb.started = true;
					object r = Call(mb, "Start");
					if (r is IEnumerator e) StartRoutine(mb, e, null);
				}
				if (startQueue.TrueForAll(m => !m.isActiveAndEnabled)) break;
			}
		}

		// ---- destroying ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			if (destroyQueue.Count == 0) return;
			List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(p => p.Value <= Time.time);
			destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due) DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			if (obj is GameObject go)
			{
				bool wasActive = go.activeInHierarchy;
				TearDown(go, wasActive);
				go.transform.DetachForDestroy();
			}
			else if (obj is Transform t)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead (" + t.name + ")");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb) EndBehaviour(mb, mb.gameObject != null && mb.gameObject.activeInHierarchy);
				c.m_Destroyed = true;
				c.gameObject?.components.Remove(c);
			}
			else obj.m_Destroyed = true;
		}

		static void TearDown(GameObject go, bool active)
		{
			foreach (Transform child in go.transform.children.ToArray())
				TearDown(child.gameObject, active && child.gameObject.activeSelf);
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb) EndBehaviour(mb, active);
				c.m_Destroyed = true;
			}
			go.m_Destroyed = true;
			objects.Remove(go);
		}

		static void EndBehaviour(MonoBehaviour mb, bool active)
		{
			if (mb.awoken && active && mb.enabled) Call(mb, "OnDisable");
			if (mb.awoken) Call(mb, "OnDestroy");
			StopAllRoutines(mb);
			CancelInvokes(mb, null);
			startQueue.Remove(mb);
		}

		internal static void KeepOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// A component or child object marks its root to survive the load in this stub, while
			// Unity applies DontDestroyOnLoad only to root objects and otherwise warns and marks
			// nothing.
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		static void LoadPendingScene()
		{
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in objects.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
			Time.LevelLoaded();
			Action setup;
			if (scenes.TryGetValue(name, out setup)) setup?.Invoke();
			else Debug.LogError("Scene '" + name + "' couldn't be loaded: the host registered no set-up for it");
			SceneLoaded?.Invoke(name);
		}

		// ---- messages by reflection ----

		static MethodInfo FindMethod(Type type, string name, Type argType, bool withArg)
		{
			string key = type.FullName + ":" + name + ":" + (withArg ? (argType?.FullName ?? "null") : "-");
			lock (methodCache)
			{
				MethodInfo found;
				if (methodCache.TryGetValue(key, out found)) return found;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name != name || m.IsGenericMethodDefinition) continue;
						ParameterInfo[] ps = m.GetParameters();
						if (withArg && ps.Length == 1 && (argType == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argType))) { found = m; break; }
						if (ps.Length == 0 && (found == null || !withArg)) { found = m; if (!withArg) break; }
					}
					if (found != null && (!withArg || found.GetParameters().Length == 1)) break;
				}
				methodCache[key] = found;
				return found;
			}
		}

		// calls a message method with no argument if the object has one; exceptions are logged, as Unity does
		internal static object Call(object target, string name)
		{
			MethodInfo m = FindMethod(target.GetType(), name, null, false);
			if (m == null) return null;
			return Invoke(target, m, null);
		}

		static object Invoke(object target, MethodInfo m, object arg)
		{
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static object CallByName(MonoBehaviour target, string name, object arg, bool withArg)
		{
			MethodInfo m = FindMethod(target.GetType(), name, arg?.GetType(), withArg && arg != null);
			if (m == null) return null;
			return Invoke(target, m, arg);
		}

		internal static bool SendTo(GameObject go, string name, object arg)
		{
			bool any = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, arg?.GetType(), true);
				if (m == null) continue;
				any = true;
				Invoke(mb, m, arg);
			}
			return any;
		}

		// ---- coroutines ----

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.m_Destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine, methodName);
			routines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopRoutines(MonoBehaviour owner, IEnumerator routine, Coroutine co, string methodName)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.owner != owner) continue;
				if ((routine != null && c.root == routine) || (co != null && c == co) || (methodName != null && c.methodName == methodName))
				{
					c.done = true;
					routines.Remove(c);
				}
			}
		}

		internal static void StopAllRoutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in routines.ToArray())
				if (c.owner == owner) { c.done = true; routines.Remove(c); }
		}

		// runs the coroutine until it yields something to wait for
		static void Step(Coroutine co)
		{
			co.waitingOn = null;
			while (!co.done)
			{
				if (co.stack.Count == 0) { Finish(co); return; }
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
				if (y is Coroutine other && other.done) continue;
				Wait(co, y);
				return;
			}
		}

		// a coroutine that waits on this one goes on at once
		static void Finish(Coroutine co)
		{
			co.done = true;
			routines.Remove(co);
			foreach (Coroutine waiting in routines.ToArray())
				if (waiting.waitingOn == co && !waiting.done) Step(waiting);
		}

		static void Wait(Coroutine co, object y)
		{
			co.waitingOn = y;
			co.waitFrame = Time.frameCount;
			co.waitedAtEnd = inEndOfFrame;
			if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
		}

		static bool Ready(Coroutine co, Type phase)
		{
			object y = co.waitingOn;
			if (phase == typeof(WaitForEndOfFrame)) return y is WaitForEndOfFrame && !(co.waitedAtEnd && co.waitFrame == Time.frameCount);
			if (phase == typeof(WaitForFixedUpdate)) return y is WaitForFixedUpdate;
			if (y is WaitForEndOfFrame || y is WaitForFixedUpdate) return false;
			if (co.waitFrame == Time.frameCount) return false;
			if (y is WaitForSeconds) return Time.time >= co.resumeAt;
			if (y is Coroutine other) return other.done;
			if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
			if (y is AsyncOperation op) return op.isDone;
			return true;
		}

		static void ResumeRoutines(Type phase)
		{
			foreach (Coroutine co in routines.ToArray())
			{
				if (co.done) continue;
				if (Ready(co, phase)) Step(co);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry i in invokes.ToArray())
			{
				if (i.due > Time.time || !invokes.Contains(i)) continue;
				if (i.owner.m_Destroyed) { invokes.Remove(i); continue; }
				invokes.Remove(i);
				CallByName(i.owner, i.method, null, false);
			}
		}
	}
}

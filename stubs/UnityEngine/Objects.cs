// Stands in for the Unity engine: Object, Component, Behaviour, MonoBehaviour, GameObject, ScriptableObject.
// A real object tree kept in memory; the message calls and destruction run through EngineHost's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int m_InstanceID = ++nextId;
		internal bool m_Destroyed;
		string m_Name = "";

		public string name
		{
			get { return GetName(); }
			set { SetName(value ?? ""); }
		}
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }

		public int GetInstanceID() { return m_InstanceID; }

		internal static bool IsAlive(Object o) { return (object)o != null && !o.m_Destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = !IsAlive(x), yNull = !IsAlive(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return IsAlive(exists); }

		public override bool Equals(object other)
		{
			if (other == null) return !IsAlive(this);
			return other is Object o && this == o;
		}
		public override int GetHashCode() { return m_InstanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// a plain copy for objects outside the tree (assets: materials, text, scriptable objects)
		internal virtual Object CloneAsset()
		{
			Object c = (Object)MemberwiseClone();
			c.m_InstanceID = ++nextId;
			c.m_Destroyed = false;
			return c;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			EngineHost.QueueDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target) { EngineHost.KeepOnLoad(target); }

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineHost.FindObjects(type)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in EngineHost.FindObjects(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineHost.Call(so, "Awake");
			EngineHost.Call(so, "OnEnable");
			return so;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public Component()
		{
			// the GameObject that AddComponent or Instantiate is building this component for
			m_GameObject = EngineHost.constructingFor;
		}

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : null; } }
		// a component's name is its GameObject's
		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && m_GameObject != null && !m_Destroyed && mb.awoken && m_GameObject.activeInHierarchy)
				{
					if (value) EngineHost.EnableBehaviour(mb);
					else EngineHost.Call(mb, "OnDisable");
				}
			}
		}

		internal void SetEnabledSilently(bool value) { m_Enabled = value; }

		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool startQueued;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object r = EngineHost.CallByName(this, methodName, value, true);
			if (r is IEnumerator e) return EngineHost.StartRoutine(this, e, methodName);
			if (r == null) Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}
		public void StopCoroutine(IEnumerator routine) { EngineHost.StopRoutines(this, routine, null, null); }
		public void StopCoroutine(string methodName) { EngineHost.StopRoutines(this, null, null, methodName); }
		public void StopAllCoroutines() { EngineHost.StopAllRoutines(this); }

		public void Invoke(string methodName, float time) { EngineHost.AddInvoke(this, methodName, time); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool dontDestroyOnLoad;
		readonly Transform m_Transform;
		string m_Tag = "Untagged";
		int m_Layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = (Transform)EngineHost.Construct(typeof(Transform), this);
			components.Add(m_Transform);
			EngineHost.Register(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed) return false;
				Transform p = m_Transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		/// <summary>
		/// Any non-empty string is accepted as a tag, and null or empty gives "Untagged". Unity, by
		/// contrast, reports an error for a tag not defined in the project, and CompareTag here is
		/// a plain string comparison with no such check.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; } }
		/// <summary>
		/// Any int is stored as the layer in this stub, unlike Unity, which accepts only layers 0
		/// to 31 and reports an error otherwise.
		/// </summary>
		public int layer { get { return m_Layer; } set { m_Layer = value; } }

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			bool after = activeInHierarchy;
			if (before != after) EngineHost.ActiveChanged(this, after);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return EngineHost.AddComponent(this, componentType); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
			{
				Component c = GetComponent(type);
				if (c != null) return c;
			}
			foreach (Transform child in m_Transform.children)
			{
				Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> l = new List<T>();
			CollectInChildren(typeof(T), includeInactive, c => l.Add((T)(object)c));
			return l.ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> l = new List<Component>();
			CollectInChildren(type, includeInactive, l.Add);
			return l.ToArray();
		}
		void CollectInChildren(Type type, bool includeInactive, Action<Component> add)
		{
			if (includeInactive || activeInHierarchy)
				foreach (Component c in components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) add(c);
			foreach (Transform child in m_Transform.children.ToArray()) child.gameObject.CollectInChildren(type, includeInactive, add);
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!EngineHost.SendTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public static GameObject Find(string name) { return EngineHost.Find(name); }
	}
}

// Stands in for the Unity engine: Object.Instantiate. A GameObject is copied with its whole tree and
// components; a component's serialized fields (public or [SerializeField], not [NonSerialized]) are copied,
// and references into the copied tree point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Instantiate(Object original)
		{
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(source, map, null);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> p in map)
				if (p.Key is Component c && !(c is Transform)) CopyFields(c, (Component)p.Value, map);

			if (clone.activeInHierarchy) EngineHost.ActiveChanged(clone, true);
			return map[original];
		}

		// builds the copy inactive so that no message runs before the whole tree and its fields are there
		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, Transform parentCopy)
		{
			GameObject go = new GameObject(source.name);
			go.m_ActiveSelf = false;
			go.tag = source.tag;
			go.layer = source.layer;
			map[source] = go;
			if (parentCopy != null) go.transform.SetParent(parentCopy, false);
			Transform st = source.transform, ct = go.transform;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			map[st] = ct;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component cc = (Component)EngineHost.Construct(c.GetType(), go);
				cc.m_GameObject = go;
				go.components.Add(cc);
				if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
				map[c] = cc;
			}
			foreach (Transform child in st.children) CopyTree(child.gameObject, map, ct);
			go.m_ActiveSelf = source.m_ActiveSelf;
			return go;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f)) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, 0));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (t.Namespace == "UnityEngine" && (t.IsValueType || t == typeof(AnimationCurve))) return true;
			if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
		{
			// A null array, List or [Serializable] class field stays null in this copy, while
			// Unity's serializer, outside [SerializeReference], gives an empty array or list and a
			// new instance of the class.
			if (value == null) return null;
			if (value is Object o)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			// The copy keeps the value's runtime type, while Unity's serializer, outside
			// [SerializeReference], stores a custom class as the field's declared type, so a
			// derived instance comes back as the base type.
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (depth > 7) return null;
			if (value is Array a)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
				return copy;
			}
			if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				Type et = t.GetGenericArguments()[0];
				foreach (object e in list) copy.Add(CopyValue(e, et, map, depth + 1));
				return copy;
			}
			if (value is AnimationCurve curve) return new AnimationCurve(curve.keys);
			if (t.IsValueType && t.Namespace == "UnityEngine") return value;
			// a [Serializable] class or struct of the game: copied member by member
			object clone = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true)
				: typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(value), f.FieldType, map, depth + 1));
			return clone;
		}
	}
}

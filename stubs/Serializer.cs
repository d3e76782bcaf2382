// Stands in for the engine's serializer: the defaults it leaves in script fields, and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serializer
	{
		/// <summary>
		/// Nesting stops at 7 levels here, both when filling defaults and when copying; Unity's
		/// serializer stops at 10.
		/// </summary>
		const int MaxDepth = 7;
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		// Fields the serializer keeps: public or [SerializeField], not static, readonly or [NonSerialized], of a type it
		// knows. Built-in components keep every field but their runtime state ([NonSerialized]).
		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			bool builtIn = typeof(Component).IsAssignableFrom(type) && !typeof(MonoBehaviour).IsAssignableFrom(type);
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsLiteral
						&& (builtIn || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && Known(f.FieldType))))
						list.Add(f);
			fieldCache[type] = list;
			return list;
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		static bool IsCustom(Type t)
		{
			return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract
				&& !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}

		static bool Known(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Single(t.GetElementType());
			if (IsList(t)) return Single(t.GetGenericArguments()[0]);
			return Single(t);
		}
		static bool Single(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && t.Assembly == typeof(Object).Assembly) || IsCustom(t);
		}

		// ---- defaults ----

		internal static void FillDefaults(Component c)
		{
			if (c is MonoBehaviour) Fill(c, 0);
		}

		static void Fill(object target, int depth)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				object v = f.GetValue(target);
				if (v == null) { v = Default(f.FieldType, depth); if (v != null) f.SetValue(target, v); }
				else FillInside(v, f.FieldType, depth);
			}
		}

		static object Default(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t)) return Activator.CreateInstance(t);
			if (IsCustom(t) && !t.IsValueType && depth < MaxDepth)
			{
				object o = New(t);
				Fill(o, depth + 1);
				return o;
			}
			return null;
		}

		static void FillInside(object v, Type t, int depth)
		{
			if (depth >= MaxDepth) return;
			Type elem = t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
			if (elem == null) { if (IsCustom(t) && !t.IsValueType) Fill(v, depth + 1); return; }
			if (!IsCustom(elem) && elem != typeof(string)) return;
			IList list = (IList)v;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == null) list[i] = Default(elem, depth);
				else if (!elem.IsValueType) Fill(list[i], depth + 1);
			}
		}

		static object New(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// ---- Instantiate ----

		internal static GameObject Clone(GameObject source, bool place, Vector3 position, Quaternion rotation)
		{
			Engine.Hold();
			try
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>();
				List<GameObject> from = new List<GameObject>(), to = new List<GameObject>();
				GameObject root = CopyTree(source, null, map, from, to);
				root.name = source.name + "(Clone)";
				for (int i = 0; i < from.Count; i++)
					for (int j = 0; j < from[i].components.Count; j++)
						CopyComponent(from[i].components[j], to[i].components[j], map);
				root.transform.position = place ? position : source.transform.position;
				root.transform.rotation = place ? rotation : source.transform.rotation;
				foreach (GameObject go in to)
					foreach (Component c in go.components.ToArray()) Engine.Created(c);
				return root;
			}
			finally { Engine.Release(); }
		}

		static GameObject CopyTree(GameObject src, GameObject parent, Dictionary<Object, Object> map, List<GameObject> from, List<GameObject> to)
		{
			GameObject dst = new GameObject(src.name);
			dst.active = src.active;
			dst.layer = src.layer;
			dst.tag = src.tag;
			if (parent != null) dst.transform.parent = parent.transform;
			map[src] = dst;
			map[src.transform] = dst.transform;
			for (int i = 1; i < src.components.Count; i++)
				map[src.components[i]] = Engine.CreateComponent(dst, src.components[i].GetType());
			from.Add(src);
			to.Add(dst);
			foreach (Transform child in src.transform.children) CopyTree(child.gameObject, dst, map, from, to);
			return dst;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
		{
			Transform ts = src as Transform;
			if (ts != null)
			{
				Transform td = (Transform)dst;
				td.localPosition = ts.localPosition;
				td.localRotation = ts.localRotation;
				td.localScale = ts.localScale;
				return;
			}
			if (src is MonoBehaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
			CopyFields(src, dst, map, 0);
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src), map, depth));
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			Type t = v.GetType();
			if (t.IsValueType || t == typeof(string)) return v;
			Array a = v as Array;
			if (a != null)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth), i);
				return na;
			}
			if (IsList(t) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				object n = Activator.CreateInstance(t);
				IDictionary d = v as IDictionary;
				if (d != null) foreach (DictionaryEntry e in d) ((IDictionary)n)[e.Key] = Copy(e.Value, map, depth);
				else foreach (object e in (IList)v) ((IList)n).Add(Copy(e, map, depth));
				return n;
			}
			if (IsCustom(t))
			{
				if (depth >= MaxDepth) return null;
				object n = New(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}
	}
}

// Stands in for the engine's base Object: identity that reads as null once destroyed, Destroy, Find, Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		int id = nextId++;
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get { Component c = this as Component; return c != null ? (c.gameObject != null ? c.gameObject.name : "") : objectName; }
			set { Component c = this as Component; if (c != null) c.gameObject.name = value; else objectName = value; }
		}

		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj)
		{
			if (IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'."); return; }
			Engine.pendingDestroys.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			Component c = target as Component;
			GameObject go = c != null ? c.gameObject : target as GameObject;
			if (go == null) return;
			while (go.transform.parent != null) go = go.transform.parent.gameObject;
			go.keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// Active scene objects only; the array's element type is the asked type.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				// Asked for Object itself, this stub returns only the game objects and none of
				// their components, whereas Unity returns the components as well.
				if (type.IsAssignableFrom(typeof(GameObject))) { found.Add(go); continue; }
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			Array arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			Material m = original as Material;
			// The copy keeps the source's name here, while Unity adds a (Clone) suffix.
			if (m != null) return new Material(m);
			Component comp = original as Component;
			GameObject source = comp != null ? comp.gameObject : original as GameObject;
			if (source == null) throw new ArgumentException("Can't instantiate " + original.GetType().Name);
			GameObject copy = Serializer.Clone(source, false, Vector3.zero, Quaternion.identity);
			if (comp == null) return copy;
			return copy.components[source.components.IndexOf(comp)];
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (original is Material) return Instantiate(original);
			Component comp = original as Component;
			GameObject source = comp != null ? comp.gameObject : original as GameObject;
			if (IsNull(source)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject copy = Serializer.Clone(source, true, position, rotation);
			if (comp == null) return copy;
			return copy.components[source.components.IndexOf(comp)];
		}
	}
}

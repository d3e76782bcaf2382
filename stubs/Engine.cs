// Stands in for the engine's player loop: scenes, prefabs, object lifecycle, messages and the frame; the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Object> pendingDestroys = new List<Object>();
		internal static bool loadingAssets, quitPending, quitCancelled;
		internal static string pendingLevel;
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static List<Component> deferred = new List<Component>();
		static int holdDepth;
		static bool hasQuit;
		static Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }
		internal static bool HasScene(string name) { return scenes.ContainsKey(name); }

		public static void LoadAssets(Action build)
		{
			bool was = loadingAssets;
			loadingAssets = true;
			try { build(); }
			finally { loadingAssets = was; }
		}

		public static void SetLayerName(int layer, string name) { LayerMask.SetLayerName(layer, name); }

		public static void Start(string sceneName) { LoadScene(sceneName); }
		public static bool HasQuit { get { return hasQuit; } }

		public static void Frame()
		{
			if (hasQuit) return;
			Time.Advance();
			if (!AudioListener.pause) AudioListener.clock += 1 / 60f;
			Input.BeginFrame();
			RunStarts();
			Physics.DispatchContacts();
			MouseDown();
			// No FixedUpdate is sent in this stub's frame, unlike Unity, which calls FixedUpdate
			// on its behaviours at a fixed time step.
			foreach (MonoBehaviour b in Live())
			{
				if (!Runs(b)) continue;
				if (!b.started) { b.started = true; Send(b, "Start", null); if (!Runs(b)) continue; }
				Send(b, "Update", null);
			}
			foreach (MonoBehaviour b in Live())
				if (b.coroutines.Count > 0) foreach (Coroutine co in b.coroutines.ToArray())
				{
					if (b.destroyed) break;
					co.Step();
					if (co.done) b.coroutines.Remove(co);
				}
			foreach (MonoBehaviour b in Live()) if (Runs(b) && b.started) Send(b, "LateUpdate", null);
			GUI.BeginFrame();
			// OnGUI runs once a frame here, while Unity calls it at least twice a frame, once for
			// the layout event and once for repaint.
			foreach (MonoBehaviour b in Live()) if (Runs(b) && b.started) Send(b, "OnGUI", null);
			EndFrame();
		}

		public static List<string> ScreenLines()
		{
			List<string> lines = new List<string>();
			foreach (GameObject go in objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components)
				{
					TextMesh tm = c as TextMesh;
					if (tm != null) lines.Add("text " + go.name + ": " + tm.text);
				}
			}
			lines.AddRange(GUI.record);
			// One line each: a text's own line breaks are shown as \n.
			for (int i = 0; i < lines.Count; i++) lines[i] = lines[i].Replace("\n", "\\n");
			return lines;
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray()) Kill(go);
			objects.Clear();
			pendingDestroys.Clear();
			deferred.Clear();
			holdDepth = 0;
			scenes.Clear();
			pendingLevel = null;
			loadingAssets = quitPending = quitCancelled = hasQuit = false;
			LayerMask.ResetLayerNames();
			Physics.ResetContacts();
			Screen.Reset();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.DeleteAll();
			Application.Reset();
			Network.Reset();
			GUI.BeginFrame();
			AudioListener.volume = 1;
			AudioListener.pause = false;
			AudioListener.clock = 0;
		}

		// ---- lifecycle ----

		internal static Component CreateComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform)) return go.transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = go;
			go.components.Add(c);
			return c;
		}

		// A component made at run time wakes at once; during a scene build or a copy, when that ends.
		internal static void Created(Component c)
		{
			if (c.gameObject.prefab) return;
			if (holdDepth > 0) deferred.Add(c);
			else if (c.gameObject.activeInHierarchy) Wake(c);
		}

		internal static void Hold() { holdDepth++; }
		internal static void Release()
		{
			if (--holdDepth > 0) return;
			Component[] list = deferred.ToArray();
			deferred.Clear();
			foreach (Component c in list)
				if (c is MonoBehaviour && !c.destroyed) Serializer.FillDefaults(c);
			foreach (Component c in list)
				if (!c.destroyed && !c.gameObject.destroyed && c.gameObject.activeInHierarchy) Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.awoken) return;
			c.awoken = true;
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) { c.EngineAwake(); return; }
			Send(b, "Awake", null);
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable", null);
		}

		internal static void Activated(GameObject go)
		{
			if (go.prefab) return;
			foreach (Component c in go.components.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (!c.awoken) { if (holdDepth == 0) Wake(c); }
				else if (c is MonoBehaviour && ((MonoBehaviour)c).enabled) Send((MonoBehaviour)c, "OnEnable", null);
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.gameObject.activeSelf) Activated(t.gameObject);
		}

		// Deactivation stops the coroutines, as in the engine.
		internal static void Deactivated(GameObject go)
		{
			// Deactivation sends no OnDisable in this stub, unlike Unity, which calls OnDisable on
			// each enabled behaviour of an object that goes inactive.
			foreach (Component c in go.components)
				if (c is MonoBehaviour) ((MonoBehaviour)c).coroutines.Clear();
			foreach (Transform t in go.transform.children) Deactivated(t.gameObject);
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy; }

		// Behaviours of the active scene objects, as a snapshot.
		static List<MonoBehaviour> Live()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components)
					if (c is MonoBehaviour && !c.destroyed) list.Add((MonoBehaviour)c);
			}
			return list;
		}

		static void RunStarts()
		{
			for (int round = 0; round < 10; round++)
			{
				bool any = false;
				foreach (MonoBehaviour b in Live())
				{
					if (b.started || !Runs(b)) continue;
					b.started = any = true;
					Send(b, "Start", null);
				}
				if (!any) return;
			}
		}

		static void MouseDown()
		{
			if (!Input.GetMouseButtonDown(0)) return;
			Camera cam = Camera.main;
			if (cam == null) return;
			RaycastHit hit;
			if (!Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit)) return;
			foreach (Component c in hit.collider.gameObject.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && Runs(b)) Send(b, "OnMouseDown", null);
			}
		}

		// Sends a message to every behaviour of the active scene objects.
		internal static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour b in Live()) if (!b.destroyed && b.awoken) Send(b, message, arg);
		}

		// ---- end of frame ----

		static void EndFrame()
		{
			while (pendingDestroys.Count > 0)
			{
				Object[] list = pendingDestroys.ToArray();
				pendingDestroys.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadScene(level);
			}
			if (quitPending)
			{
				quitPending = quitCancelled = false;
				Broadcast("OnApplicationQuit", null);
				if (!quitCancelled || quitPending) hasQuit = true;
				quitPending = false;
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				if (go.transform.parent != null && !go.transform.parent.gameObject.destroyed)
					go.transform.parent.children.Remove(go.transform);
				Kill(go);
				return;
			}
			Component c = o as Component;
			if (c != null)
			{
				c.gameObject.components.Remove(c);
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null) b.coroutines.Clear();
			}
			o.destroyed = true;
		}

		/// <summary>
		/// A destroyed object's behaviours get no OnDisable or OnDestroy in this stub, unlike
		/// Unity, which calls them on behaviours that were awake.
		/// </summary>
		static void Kill(GameObject go)
		{
			go.destroyed = true;
			objects.Remove(go);
			foreach (Component c in go.components)
			{
				c.destroyed = true;
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null) b.coroutines.Clear();
			}
			foreach (Transform t in go.transform.children) Kill(t.gameObject);
		}

		static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) Kill(go);
			Application.loadedLevelName = name;
			Hold();
			try { build(); }
			finally { Release(); }
		}

		// ---- messages ----

		// The method the most derived class declares under that name, private ones too, searching base classes.
		internal static MethodInfo FindMethod(Type type, string name, bool anyArity = false)
		{
			Dictionary<string, MethodInfo> byName;
			if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
			string key = anyArity ? name + "*" : name;
			MethodInfo found;
			if (byName.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && (anyArity || m.GetParameters().Length <= 1) && (found == null || m.GetParameters().Length > 0)) found = m;
			byName[key] = found;
			return found;
		}

		// Calls the message if the behaviour has it; false when it has none.
		internal static bool Send(MonoBehaviour b, string name, object arg)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1) args = new object[] { arg != null || !ps[0].ParameterType.IsValueType ? arg : Activator.CreateInstance(ps[0].ParameterType) };
			IEnumerator routine = Invoke(b, m, args) as IEnumerator;
			if (routine != null) b.StartCoroutine(routine);
			return true;
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
			catch (ArgumentException e) { LogException(e); return null; }
		}

		// Like the engine, a script's exception is logged and the frame goes on.
		internal static void LogException(Exception e)
		{
			Debug.LogError(e.GetType().Name + ": " + e.Message);
			Console.Error.WriteLine(e.ToString());
		}

		internal static string Num(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
	}
}

// Stands in for the engine's input devices: joysticks, keys, axes and the mouse, which the host sets.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static string[] joysticks = new string[0];
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static bool[] buttons = new bool[3], buttonsBefore = new bool[3], buttonsDown = new bool[3];
		static Vector3 mouse;

		public static string[] GetJoystickNames() { return (string[])joysticks.Clone(); }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		/// <summary>
		/// Only a single lowercase letter maps to a key here, and any other name gives None and so
		/// false, where Unity also accepts names such as "space".
		/// </summary>
		public static bool GetKeyDown(string name) { return down.Contains(ToKey(name)); }
		/// <summary>
		/// An axis the host never set gives 0 here, where Unity throws an ArgumentException for an
		/// axis that is not set up; the value comes back exactly as set, with none of Unity's
		/// smoothing.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }

		// ---- host side ----
		public static void SetJoystickNames(params string[] names) { joysticks = (string[])names.Clone(); }
		public static void SetKey(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		public static void SetMouseButton(int button, bool isHeld) { buttons[button] = isHeld; }

		static KeyCode ToKey(string name)
		{
			return name.Length == 1 && name[0] >= 'a' && name[0] <= 'z' ? (KeyCode)name[0] : KeyCode.None;
		}

		// Edges against the previous frame.
		internal static void BeginFrame()
		{
			down.Clear();
			foreach (KeyCode k in held) if (!before.Contains(k)) down.Add(k);
			before = new HashSet<KeyCode>(held);
			for (int i = 0; i < buttons.Length; i++) { buttonsDown[i] = buttons[i] && !buttonsBefore[i]; buttonsBefore[i] = buttons[i]; }
		}

		internal static void Reset()
		{
			joysticks = new string[0];
			held.Clear(); down.Clear(); before.Clear(); axes.Clear();
			buttons = new bool[3]; buttonsBefore = new bool[3]; buttonsDown = new bool[3];
			mouse = Vector3.zero;
		}
	}

	public enum KeyCode
	{
		None = 0,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
		Joystick2Button0 = 370, Joystick2Button1, Joystick2Button2, Joystick2Button3, Joystick2Button4, Joystick2Button5, Joystick2Button6, Joystick2Button7, Joystick2Button8, Joystick2Button9, Joystick2Button10, Joystick2Button11, Joystick2Button12, Joystick2Button13, Joystick2Button14, Joystick2Button15, Joystick2Button16, Joystick2Button17, Joystick2Button18, Joystick2Button19,
		Joystick3Button0 = 390, Joystick3Button1, Joystick3Button2, Joystick3Button3, Joystick3Button4, Joystick3Button5, Joystick3Button6, Joystick3Button7, Joystick3Button8, Joystick3Button9, Joystick3Button10, Joystick3Button11, Joystick3Button12, Joystick3Button13, Joystick3Button14, Joystick3Button15, Joystick3Button16, Joystick3Button17, Joystick3Button18, Joystick3Button19,
		Joystick4Button0 = 410, Joystick4Button1, Joystick4Button2, Joystick4Button3, Joystick4Button4, Joystick4Button5, Joystick4Button6, Joystick4Button7, Joystick4Button8, Joystick4Button9, Joystick4Button10, Joystick4Button11, Joystick4Button12, Joystick4Button13, Joystick4Button14, Joystick4Button15, Joystick4Button16, Joystick4Button17, Joystick4Button18, Joystick4Button19,
	}
}

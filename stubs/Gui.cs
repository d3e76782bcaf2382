// Stands in for the engine's immediate-mode GUI and Graphics.DrawTexture: calls are recorded for the screen print, not drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Label, Button and DrawTexture only append a line of text to record and draw nothing, unlike
	/// Unity, which renders them.
	/// </summary>
	public static class GUI
	{
		internal static List<string> record = new List<string>();
		public static Color color = Color.white;

		internal static void BeginFrame() { record.Clear(); color = Color.white; }

		public static void Label(Rect position, string text) { record.Add("label: " + text); }

		// True in the frame the left button went down inside the rectangle (GUI y runs from the top).
		public static bool Button(Rect position, string text)
		{
			record.Add("button: " + text);
			if (!Input.GetMouseButtonDown(0)) return false;
			Vector3 m = Input.mousePosition;
			float y = Screen.height - m.y;
			return m.x >= position.x && m.x < position.x + position.width && y >= position.y && y < position.y + position.height;
		}

		public static void DrawTexture(Rect position, Texture image) { Graphics.DrawTexture(position, image); }
	}

	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { GUI.record.Add("label: " + text); }
		/// <summary>
		/// Returns the position it was given, where Unity's returns it as moved by the user's
		/// scrolling.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
	}

	public static class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture)
		{
			if (texture == null) return;
			GUI.record.Add("texture " + texture.name + " " + Engine.Num(screenRect.x) + " " + Engine.Num(screenRect.y) + " "
				+ Engine.Num(screenRect.width) + " " + Engine.Num(screenRect.height));
		}
	}
}

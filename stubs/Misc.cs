// Stands in for the engine's Time, Debug, Application, PlayerPrefs and Resources.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Time
	{
		public static float time, deltaTime, timeScale = 1;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount;

		internal static void Advance()
		{
			// Each frame here lasts a fixed sixtieth of a second scaled by timeScale, unlike
			// Unity, where deltaTime follows the real time between frames.
			deltaTime = timeScale / 60f;
			time += deltaTime;
			frameCount++;
		}
		internal static void Reset() { time = deltaTime = 0; timeScale = 1; fixedDeltaTime = 0.02f; frameCount = 0; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public delegate void LogCallback(string condition, string stackTrace, LogType type);

	public static class Debug
	{
		public static void Log(object message) { Write("", message, LogType.Log); }
		public static void LogWarning(object message) { Write("Warning: ", message, LogType.Warning); }
		public static void LogError(object message) { Write("Error: ", message, LogType.Error); }
		/// <summary>
		/// Draws nothing in this stub, while Unity shows the line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static void Write(string prefix, object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine("[" + Time.frameCount + "] " + prefix + text);
			// The callback gets an empty stack trace here, where Unity passes the real one.
			if (Application.logCallback != null) Application.logCallback(text, "", type);
		}
	}

	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, Android, PS3 }

	public static class Application
	{
		internal static LogCallback logCallback;
		public static int targetFrameRate = -1;
		public static string loadedLevelName = "";
		public static string persistentDataPath { get; set; } = "save";

		public static RuntimePlatform platform
		{
			get
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		// Takes effect at the end of the frame.
		public static void LoadLevel(string name)
		{
			if (!Engine.HasScene(name)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
			Engine.pendingLevel = name;
		}

		public static void Quit() { Engine.quitPending = true; }
		public static void CancelQuit() { Engine.quitCancelled = true; }
		// One handler, as in the engine: a new one replaces it, null removes it.
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		internal static void Reset() { logCallback = null; targetFrameRate = -1; loadedLevelName = ""; }
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory here and are lost when the process ends, unlike Unity, which
		/// keeps them on disk between runs.
		/// </summary>
		static Dictionary<string, object> values = new Dictionary<string, object>();

		static T Get<T>(string key, T fallback) { object v; return values.TryGetValue(key, out v) && v is T ? (T)v : fallback; }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void DeleteAll() { values.Clear(); }
	}

	public static class Resources
	{
		/// <summary>
		/// Does nothing in this stub, while Unity unloads the assets no longer referenced.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Plays a script of device and network events (NOTES.md "The start") into the engine stand-in.
/// Each event is applied at the start of its frame, before that frame runs: `screen` prints what
/// the last frame left on the screen, and `end` stops the run before its frame.
/// </summary>
public class ScriptPlayer
{
	class Step
	{
		public int frame;
		public int line;
		public string verb;
		public string rest;
		public string[] args;
	}

	List<Step> steps = new List<Step>();
	List<string> pads = new List<string>();
	int mouseUpFrame = -1;
	/// <summary>Frames run when the script has no end (or there is no script).</summary>
	public int maxFrames = 120;

	public ScriptPlayer(IEnumerable<string> lines)
	{
		int n = 0;
		foreach (string raw in lines)
		{
			n++;
			string text = raw;
			int hash = text.IndexOf('#');
			if (hash >= 0) text = text.Substring(0, hash);
			text = text.Trim();
			if (text.Length == 0) continue;

			string[] parts = text.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
			Step step = new Step();
			step.line = n;
			if (parts.Length < 2 || !int.TryParse(parts[0], out step.frame))
			{
				Console.WriteLine("script line " + n + " skipped: " + raw);
				continue;
			}
			step.verb = parts[1].ToLowerInvariant();
			step.rest = parts.Length > 2 ? parts[2].Trim() : "";
			step.args = step.rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			steps.Add(step);
		}
		// Stable: by frame, then by line.
		steps.Sort(delegate (Step a, Step b) { return a.frame != b.frame ? a.frame.CompareTo(b.frame) : a.line.CompareTo(b.line); });
	}

	public static ScriptPlayer Load(string path)
	{
		return new ScriptPlayer(File.ReadAllLines(path));
	}

	/// <summary>
	/// Runs frames 1.. until `end`, a quit, or (without `end`) maxFrames or the last event's frame,
	/// then prints the screen once more.
	/// </summary>
	public void Run()
	{
		bool hasEnd = false;
		int lastFrame = maxFrames;
		foreach (Step step in steps)
		{
			if (step.verb == "end") hasEnd = true;
			if (step.frame > lastFrame) lastFrame = step.frame;
		}

		int next = 0;
		for (int frame = 1; hasEnd || frame <= lastFrame; frame++)
		{
			if (frame == mouseUpFrame) Input.SetMouseButton(0, false);
			bool ended = false;
			while (next < steps.Count && steps[next].frame <= frame)
			{
				if (Apply(steps[next], frame)) ended = true;
				next++;
			}
			if (ended) break;
			Engine.Frame();
			if (Engine.HasQuit) break;
		}
		PrintScreen();
	}

	/// <summary>
	/// Applies one event; true for `end`.
	/// </summary>
	bool Apply(Step step, int frame)
	{
		string[] a = step.args;
		switch (step.verb)
		{
			case "pad":
				pads.Add(step.rest);
				Input.SetJoystickNames(pads.ToArray());
				break;
			case "unplug":
				pads.Remove(step.rest);
				Input.SetJoystickNames(pads.ToArray());
				break;
			case "press":
			case "release":
				Input.SetKey((KeyCode)((int)KeyCode.Joystick1Button0 + (int.Parse(a[0]) - 1) * 20 + int.Parse(a[1])), step.verb == "press");
				break;
			case "axis":
				Input.SetAxis("Joy" + a[0] + " Axis " + a[1], float.Parse(a[2], CultureInfo.InvariantCulture));
				break;
			case "key":
				Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), a[0], true), a[1].ToLowerInvariant() == "down");
				break;
			case "click":
				if (!PointAt(step)) break;
				Input.SetMouseButton(0, true);
				mouseUpFrame = frame + 1;
				break;
			case "connect":
				Network.ClientConnect(a[0]);
				break;
			case "rpc":
				string[] rpcArgs = new string[Math.Max(0, a.Length - 2)];
				Array.Copy(a, 2, rpcArgs, 0, rpcArgs.Length);
				Network.ClientRPC(a[0], a[1], rpcArgs);
				break;
			case "disconnect":
				Network.ClientDisconnect(a[0]);
				break;
			case "screen":
				PrintScreen();
				break;
			case "end":
				return true;
			default:
				Console.WriteLine("script line " + step.line + ": unknown event " + step.verb);
				break;
		}
		return false;
	}

	/// <summary>
	/// Moves the mouse for a click: to a point, to where the named active object shows in the main
	/// camera, or nowhere (it stays put). False when the object or camera is missing.
	/// </summary>
	bool PointAt(Step step)
	{
		float x, y;
		if (step.args.Length == 2 && float.TryParse(step.args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			&& float.TryParse(step.args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
		{
			Input.SetMousePosition(new Vector3(x, y, 0));
			return true;
		}
		if (step.rest.Length == 0) return true;

		GameObject target = GameObject.Find(step.rest);
		Camera cam = Camera.main;
		if (target == null || cam == null)
		{
			Console.WriteLine("script line " + step.line + ": cannot click " + step.rest + (target == null ? " (no such active object)" : " (no main camera)"));
			return false;
		}
		Input.SetMousePosition(cam.WorldToScreenPoint(target.transform.position));
		return true;
	}

	public void PrintScreen()
	{
		Console.WriteLine("--- screen (frame " + Time.frameCount + ") ---");
		foreach (string line in Engine.ScreenLines())
		{
			Console.WriteLine(line);
		}
	}
}

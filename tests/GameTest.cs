using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh engine stand-in, fresh Managers and its own data folder, and can
/// start the game as the example does.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected string dataPath;
	List<string> pads = new List<string>();

	protected const string XBoxPad = "Microsoft X-Box 360 pad";

	protected GameTest()
	{
		Engine.Reset();
		Managers.ouyaManager = null;
		Managers.gameManager = null;
		Managers.aiManager = null;
		Managers.logManager = null;
		Managers.controllerManager = null;
		Managers.menuManager = null;
		Managers.playerManager = null;
		Managers.weaponManager = null;
		Managers.gameTypeController = null;
		Managers.sfxManager = null;
		Managers.analyticsManager = null;
		Managers.managers = new List<Manager>();
		Managers.allReady = false;
		dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Application.persistentDataPath = dataPath;
	}

	public void Dispose()
	{
		Directory.Delete(dataPath, true);
	}

	/// <summary>
	/// Registers the example's scenes, plugs in the pads and loads "00 GameManager".
	/// </summary>
	protected void StartGame(params string[] padNames)
	{
		foreach (string pad in padNames) Plug(pad);
		Scenes.Register();
		Engine.Start("00 GameManager");
	}

	protected void Frames(int count)
	{
		for (int i = 0; i < count; i++) Engine.Frame();
	}

	protected void Plug(string name)
	{
		pads.Add(name);
		Input.SetJoystickNames(pads.ToArray());
	}

	protected void Unplug(string name)
	{
		pads.Remove(name);
		Input.SetJoystickNames(pads.ToArray());
	}

	protected static KeyCode Button(int pad, int button)
	{
		return (KeyCode)((int)KeyCode.Joystick1Button0 + (pad - 1) * 20 + button);
	}

	/// <summary>
	/// Holds a pad's button for a few frames, then lets it go and runs a few more.
	/// </summary>
	protected void Tap(int pad, int button, int frames = 4)
	{
		Input.SetKey(Button(pad, button), true);
		Frames(frames);
		Input.SetKey(Button(pad, button), false);
		Frames(frames);
	}

	protected void Axis(int pad, int axis, float value)
	{
		Input.SetAxis("Joy" + pad + " Axis " + axis, value);
	}

	/// <summary>
	/// Left button down for one frame at a screen point, up the next.
	/// </summary>
	protected void Click(Vector3 screenPoint)
	{
		Input.SetMousePosition(screenPoint);
		Input.SetMouseButton(0, true);
		Engine.Frame();
		Input.SetMouseButton(0, false);
		Engine.Frame();
	}

	protected void Click(string objectName)
	{
		Click(Camera.main.WorldToScreenPoint(GameObject.Find(objectName).transform.position));
	}

	protected static string Screen()
	{
		return string.Join("\n", Engine.ScreenLines());
	}

	protected static string Text(string objectName)
	{
		return GameObject.Find(objectName).GetComponent<TextMesh>().text;
	}
}

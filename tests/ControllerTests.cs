/*
 * Drives the game through controller scenarios and checks what the managers, the text meshes and
 * the saved mapping files show afterwards. The scenarios cover pads plugged in and out in the menu
 * and in a level, a known pad read through its mapping, and an unknown pad being mapped, tested
 * and saved. They also cover the mapping editor opening, saving and deleting mappings, and a
 * networked phone taking a seat. Most tests start the game, run frames until the controller list
 * has settled, then feed input as button taps, mouse clicks, axis values or network RPCs before
 * asserting.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public class ControllerTests : JobTest
{
	/// <summary>
	/// A pad name with no mapping for it: starting with it brings up the unknown-controller alert,
	/// and the mapper saves its file under this name.
	/// </summary>
	const string GenericPad = "Generic USB Joystick";

	/// <summary>
	/// The tests list the files in this folder to see which mappings were written, kept or deleted.
	/// </summary>
	string MappingFolder { get { return Path.Combine(dataPath, "ControllerMappings"); } }

	[Fact]
	public void APadPluggedInLaterJoinsAndUnpluggedLeavesItsSeatToTheAI()
	{
		StartGame();
		// After 65 frames the controller list is still empty, so the pad plugged in next is found
		// while the game is already running.
		Frames(65);
		Assert.Empty(Managers.controllerManager.controllers);
		Plug(XBoxPad);
		Frames(60);
		Assert.Equal("Press <color=lime>'O'</color> to Join", Text("Instruction Text"));
		// Pad 1's button 0 is read as O, the join button named in the instruction text just
		// checked.
		Tap(1, 0);
		Assert.Equal(Player1, Managers.playerManager.FindPlayerByController(Managers.controllerManager.controllers[0]));

		// Unplugging drops the name from the joystick list. Within 60 frames the controller is
		// gone and the seat's character has an AI again.
		Unplug(XBoxPad);
		Frames(60);
		Assert.Empty(Managers.controllerManager.controllers);
		Assert.Null(Player1.GetController());
		Assert.NotNull(Player1.character.ai);
	}

	[Fact]
	public void APadUnpluggedInALevelWithTheBossLeavesItsCharacterToTheAI()
	{
		JoinAndPlayLevel();
		// Four seats and the boss's player.
		Assert.Equal(5, Managers.playerManager.players.Count);
		// Any error logged while the pad is unplugged with the menu open is collected here and
		// fails the test.
		List<string> errors = new List<string>();
		Application.RegisterLogCallback(delegate (string text, string stack, LogType type)
		{
			if (type == LogType.Error) errors.Add(text);
		});

		// Unplugged with its in-game menu open: the menu closes and play goes on.
		Tap(1, 7);
		// Pad 1's button 7, held for four frames, put the game into the in-game menu.
		Assert.Equal(GameState.inGameMenu, Managers.gameManager.state);
		Unplug(XBoxPad);
		Frames(60);
		Assert.Equal(GameState.game, Managers.gameManager.state);
		Assert.Empty(errors);
		Assert.Empty(Managers.controllerManager.controllers);
		Assert.Null(Player1.GetController());
		Assert.NotNull(Player1.character.ai);
	}

	[Fact]
	public void APadIsReadThroughItsMapping()
	{
		StartGame(XBoxPad);
		Frames(65);
		Input.SetKey(Button(1, 1), true);
		Input.SetKey(Button(1, 2), true);
		Input.SetKey(Button(1, 3), true);
		// Worked values: axis 1 at 0.5 gives stick1.x 0.5. Axis 2 at -1 is inverted to stick1.y 1.
		// Axis 5 at 0.75 gives stick2.y -0.75. Axis 7 at -1 gives dpad.x -1. Buttons 1, 2 and 3
		// turn out as jump, ouya_U and ouya_Y.
		Axis(1, 1, 0.5f);
		Axis(1, 2, -1);
		Axis(1, 5, 0.75f);
		Axis(1, 7, -1);
		Frames(1);
		Controller pad = Managers.controllerManager.controllers[0];
		Assert.True(pad.jump && pad.ouya_U && pad.ouya_Y);
		Assert.False(pad.fire || pad.menu);
		// Axis 2 and 5 are inverted: y is positive when pushed up.
		Assert.Equal(new Vector2(0.5f, 1), pad.stick1);
		// Axis 4 is never set, so stick2.x stays 0.
		Assert.Equal(new Vector2(0, -0.75f), pad.stick2);
		Assert.Equal(new Vector2(-1, 0), pad.dpad);
	}

	[Fact]
	public void AnUnknownPadIsMappedTestedAndSavedThenJoins()
	{
		StartGame(GenericPad);
		Frames(65);
		Assert.Equal(GameState.controllerMappingAlert, Managers.gameManager.state);
		Assert.Contains("Controller Alert: Unknown controller found", Screen());
		// The first click at the screen centre accepts the alert and opens the mapper.
		Click(new Vector3(640, 360, 0));
		Frames(1);
		// The pad name is cut to its first ten characters, "Generic US", with "..." added.
		Assert.Equal("Generic US...", Text("Controller Name"));
		Assert.Contains("<b>Generic USB Joystick</b>", Text("Message Text"));
		// The second click at the centre passes the message that names the pad.
		Click(new Vector3(640, 360, 0));

		// O on button 0; left stick y on axis 2, inverted.
		Click("O");
		// Each input is chosen by clicking its marker, then the raw button or axis it maps to, in
		// that order.
		Click("Button 0");
		Click("Left Stick Y");
		Click("Axis 2");
		Click("Axis 2 Invert");
		Click("Test");
		// In test mode the marker of a pressed, mapped input moves to layer Scenes.BG. Two frames
		// let the mapper read the button.
		Input.SetKey(Button(1, 0), true);
		Frames(2);
		Assert.Equal(Scenes.BG, GameObject.Find("O").layer);
		Input.SetKey(Button(1, 0), false);

		Click("Done");
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		// The saved file's name starts with the pad name and an underscore, and the JSON records
		// that same file name.
		string file = Directory.GetFiles(MappingFolder, GenericPad + "_*")[0];
		ControllerMapper.JsonExportMap map = JsonMapper.ToObject<ControllerMapper.JsonExportMap>(File.ReadAllText(file));
		Assert.Equal(Path.GetFileName(file), map.filename);
		// One entry per mapped input, in the order they were mapped: a button id for O, an axis id
		// with its invert flag for the stick.
		Assert.Equal(2, map.buttons.Count);
		Assert.Equal("O", map.buttons[0].name);
		Assert.Equal(0, map.buttons[0].buttonIds[0]);
		Assert.Equal("Left Stick Y", map.buttons[1].name);
		Assert.Equal(2, map.buttons[1].axisIds[0].id);
		Assert.True(map.buttons[1].axisIds[0].inverted);

		// The mapping is in use at once: O joins.
		Tap(1, 0);
		// O now leads on to character selection, so the new mapping is already in use.
		Assert.Equal("Select character", Text("Instruction Text"));
	}

	[Fact]
	public void AnotherPadsALeavesTheMapperWithoutSaving()
	{
		// The Xbox pad is joystick 1 and the generic pad joystick 2, so Tap(1, 1) is the other
		// pad's A.
		StartGame(XBoxPad, GenericPad);
		OpenTheMapper();
		Click("O");
		Click("Button 0");
		Tap(1, 1);
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Assert.Null(GameObject.Find("ControllerMapper"));
		// The folder still holds a single file, so the half-made mapping for the generic pad was
		// not written.
		Assert.Single(Directory.GetFiles(MappingFolder));
		Assert.Equal("Press <color=lime>'O'</color> to Join", Text("Instruction Text"));
	}

	[Fact]
	public void TheEditorOpensASavedMappingInTheMapperAndSavesItBack()
	{
		StartGame(XBoxPad);
		Frames(65);
		Tap(1, 0);
		// After O joins, button 3 (Y) opens the mapping editor and the next O opens the selected
		// mapping in the mapper.
		Tap(1, 3);
		Tap(1, 0);
		Assert.Equal(GameState.controllerMapping, Managers.gameManager.state);
		// GameObject.Find gives null for an object it cannot find, and the Object-to-bool
		// conversion makes that false: the mapping list is not shown while the mapper is open.
		Assert.False(GameObject.Find("Mapping List"));
		Assert.Equal("Microsoft ...", Text("Controller Name"));
		// Hovering O shows the input it is mapped to, button 0.
		Input.SetMousePosition(Camera.main.WorldToScreenPoint(GameObject.Find("O").transform.position));
		Frames(1);
		Assert.Equal(Scenes.BG, GameObject.Find("Button 0").layer);

		Click("Done");
		Assert.Equal(GameState.controllerMapperEditor, Managers.gameManager.state);
		// Done saves and returns to the editor, whose list shows the Xbox mapping in yellow as the
		// selected one.
		Assert.Equal("<color=yellow>Microsoft X-Box 360 pad</color>\n", Text("Mapping List"));
		string[] files = Directory.GetFiles(MappingFolder);
		// The saved file keeps its preinstalled name and still carries the uid field.
		Assert.Equal("Microsoft X-Box 360 pad_preinstalled", Path.GetFileName(Assert.Single(files)));
		Assert.Contains("\"uid\":\"ONLY AVAILABLE ON OUYA!\"", File.ReadAllText(files[0]));
	}

	[Fact]
	public void APadPluggedInAfterANetworkedOneReadsAndEditsItsOwnJoystick()
	{
		StartGame();
		Frames(30);
		Network.ClientConnect("127.0.0.2");
		Network.ClientRPC("127.0.0.2", "CreateNetworkedPlayer", "phone");
		Plug(XBoxPad);
		Frames(60);
		// Joystick 1, second in the list: O joins; Y opens the editor, O its mapping in the mapper.
		Tap(1, 0);
		// The networked phone took controller index 0, so the pad is index 1 but is still read as
		// joystick 1 through Button(1, x).
		Assert.True(Managers.controllerManager.controllers[1].active);
		Tap(1, 3);
		Tap(1, 0);
		Assert.Equal(GameState.controllerMapping, Managers.gameManager.state);
		Click("Test");
		Input.SetKey(Button(1, 0), true);
		Frames(2);
		Assert.Equal(Scenes.BG, GameObject.Find("O").layer);
	}

	[Fact]
	public void TheEditorDeletesTheSelectedMappingAndALeaves()
	{
		StartGame(XBoxPad);
		Frames(65);
		Tap(1, 0);
		Tap(1, 3);
		// Button 2 (U) in the editor deletes the selected mapping: the only file goes and the list
		// text becomes empty.
		Tap(1, 2);
		Assert.Empty(Directory.GetFiles(MappingFolder));
		Assert.Equal("", Text("Mapping List"));
		// The pad has no mapping now: the alert comes up.
		Assert.Equal(GameState.controllerMappingAlert, Managers.gameManager.state);
		// O and U on the empty list do nothing.
		List<string> errors = new List<string>();
		Application.RegisterLogCallback(delegate (string text, string stack, LogType type)
		{
			if (type == LogType.Error) errors.Add(text);
		});
		// Taps are held for eight frames here so that each press is seen by the empty list.
		Tap(1, 0, 8);
		Tap(1, 2, 8);
		Assert.Empty(errors);

		// The empty list takes input once each 0.1 s: A is held that long.
		Tap(1, 1, 8);
		// A on the empty list leaves the editor for the menu and removes the editor object.
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Assert.Null(GameObject.Find("ControllerMapperEditor"));
	}

	[Fact]
	public void ANetworkedPadGetsASeatPlaysTheMenuAndLeavesItToTheAI()
	{
		StartGame();
		Frames(30);
		Network.ClientConnect("127.0.0.2");
		Network.ClientRPC("127.0.0.2", "CreateNetworkedPlayer", "phone");
		// The server answers the client's request with an RPC that names the view id and the
		// client's address.
		Assert.Contains("NetworkPlayerOK ViewID 1 127.0.0.2", Network.sentRPCs);
		Assert.True(Player1.GetController().networked);
		Frames(2);
		Assert.Equal("<color=orange>Join</color>", Text("Controller Text 1"));

		// Fire joins; the direction moves the stick; fire again takes the character.
		Network.ClientRPC("127.0.0.2", "PlayerControlBtn", "fireOn");
		// The fire button arrives as separate on and off RPCs, each followed by two frames so the
		// press and the release are both read.
		Frames(2);
		Network.ClientRPC("127.0.0.2", "PlayerControlBtn", "fireOff");
		Frames(2);
		Assert.Equal("Select character", Text("Instruction Text"));
		// Along x is the stick's x; along z its y, the other way.
		Network.ClientRPC("127.0.0.2", "PlayerControlDirection", "1,0,0.5");
		Frames(2);
		Assert.Equal(new Vector2(1, -0.5f), Player1.GetController().stick1);
		// The push to the right also moved the character selector to id 1.
		Assert.Equal(1, Player1.selector.characterObjId);
		Network.ClientRPC("127.0.0.2", "PlayerControlDirection", "0,0,0");
		Frames(20);
		Network.ClientRPC("127.0.0.2", "PlayerControlBtn", "fireOn");
		Frames(2);
		Network.ClientRPC("127.0.0.2", "PlayerControlBtn", "fireOff");
		Frames(2);
		Assert.Equal("<color=#ff0000>player1</color> choose game type", Text("Instruction Text"));

		// A dropped client removes its controller. The character goes to an AI, which is found in
		// the attacking state.
		Network.ClientDisconnect("127.0.0.2");
		Frames(2);
		Assert.Empty(Managers.controllerManager.controllers);
		Assert.Null(Player1.GetController());
		Assert.Equal(AiState.attacking, Player1.character.ai.state);
	}
}

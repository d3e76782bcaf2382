/*
 * Tests that run the game under the GameTest harness without entering a level. Most start it with
 * a pad name, run enough frames for the menu to come up, then drive pad axes, buttons, network
 * calls or manager methods directly and assert on the resulting state. The mapping tests first
 * write JSON files into the persistent data folder, before StartGame, so the controller manager
 * can find them when the game starts. Mapped and SaveMapping build those files in the same shape
 * the ControllerMapper export types take.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on that need no level: flags, key codes, mappings, joining, the menu's
/// stepping, the sound pool, the log and the projectile explosion filters.
/// </summary>
public class RuleTests : GameTest
{
	[Fact]
	public void BitFieldSetsForcesChecksAndClears()
	{
		BitField bits = new BitField();
		bits.InitBits(false);
		// SetBit with false adds a bit and keeps the others, so bits 1 and 3 are both set here;
		// with true, at the later call for bit 5, it leaves that bit alone in the field.
		bits.SetBit(1, false);
		bits.SetBit(3, false);
		Assert.True(bits.CheckBit(1) && bits.CheckBit(3));
		// CheckBitExclusive holds only when the bit is the sole one set: it fails while bit 1 is
		// also set and passes once bit 1 is cleared.
		Assert.False(bits.CheckBitExclusive(3));
		bits.ClearBit(1);
		Assert.False(bits.CheckBit(1));
		Assert.True(bits.CheckBitExclusive(3));
		bits.SetBit(5, true);
		Assert.False(bits.CheckBit(3));
		Assert.True(bits.CheckBitExclusive(5));
		// InitBits(true) sets the whole field, bits 0 through 31, so no single bit is exclusive
		// any more.
		bits.InitBits(true);
		Assert.True(bits.CheckBit(0) && bits.CheckBit(31));
		Assert.False(bits.CheckBitExclusive(0));
	}

	/// <summary>
	/// Pads 0 to 3 and buttons 0 to 19 map to key codes, with the pad index counted from zero and
	/// the key name from one; anything outside either range gives KeyCode.None.
	/// </summary>
	[Theory]
	[InlineData(0, 0, KeyCode.Joystick1Button0)]
	[InlineData(0, 19, KeyCode.Joystick1Button19)]
	[InlineData(1, 0, KeyCode.Joystick2Button0)]
	[InlineData(2, 7, KeyCode.Joystick3Button7)]
	[InlineData(3, 19, KeyCode.Joystick4Button19)]
	[InlineData(4, 0, KeyCode.None)]
	[InlineData(-1, 0, KeyCode.None)]
	[InlineData(0, 20, KeyCode.None)]
	[InlineData(3, -1, KeyCode.None)]
	public void JoystickKeyCodesCoverFourPadsOfTwentyButtons(int pad, int button, KeyCode expected)
	{
		Assert.Equal(expected, Helper.GetJoystickKeyCode(pad, button));
	}

	[Fact]
	public void RgbToHtmlRoundsChannelsAndDropsAlpha()
	{
		Assert.Equal("#ffffff", Helper.RgbToHtml(Color.white));
		// Each channel is scaled by 255 and rounded: 0.5 gives 127.5, which becomes 128 or 80 in
		// hex. The alpha of 0 leaves no trace.
		Assert.Equal("#ff8000", Helper.RgbToHtml(new Color(1, 0.5f, 0, 0)));
		// 0.04 times 255 is 10.2, which becomes 10 or 0a; 0.1 times 255 is 25.5, which rounds up
		// to 26 or 1a.
		Assert.Equal("#000a1a", Helper.RgbToHtml(new Color(0, 0.04f, 0.1f)));
	}

	static string MappingFolder()
	{
		string folder = Path.Combine(Application.persistentDataPath, "ControllerMappings");
		// CreateDirectory does nothing when the folder already exists, so every caller can write
		// into it straight away.
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// The button ids are raw pad buttons; each axis number becomes one axis entry, so -5 gives
	/// axis 5 inverted.
	/// </summary>
	static ControllerMapper.JsonExportButton Mapped(string name, int[] buttonIds, params int[] axes)
	{
		ControllerMapper.JsonExportButton button = new ControllerMapper.JsonExportButton();
		button.name = name;
		button.buttonIds = new List<int>(buttonIds);
		button.axisIds = new List<ControllerMapper.JsonExportAxis>();
		// A negative axis number stands for that axis inverted.
		foreach (int axis in axes)
		{
			ControllerMapper.JsonExportAxis exportAxis = new ControllerMapper.JsonExportAxis();
			exportAxis.id = System.Math.Abs(axis);
			exportAxis.inverted = axis < 0;
			button.axisIds.Add(exportAxis);
		}
		return button;
	}

	/// <summary>A mapping file in the layout the mapper saves.</summary>
	static void SaveMapping(string file, string controllerName, string uid, params ControllerMapper.JsonExportButton[] buttons)
	{
		ControllerMapper.JsonExportMap map = new ControllerMapper.JsonExportMap();
		map.version = 1;
		map.controllerName = controllerName;
		map.uid = uid;
		map.buttons = new List<ControllerMapper.JsonExportButton>(buttons);
		map.filename = file;
		// The file keeps the name it is given, with no extension added, and the map's filename
		// field holds the same name.
		File.WriteAllText(Path.Combine(MappingFolder(), file), JsonMapper.ToJson(map));
	}

	[Fact]
	public void MappingsAreFoundByNameOrUidOrAll()
	{
		// A lookup by name finds Pad B; a uid match finds it under any other name; the uid ALL
		// CONTROLLERS with a pad name gives just that pad's map. With both set to ALL CONTROLLERS
		// it returns every map, here two: Pad B's and the one for XBoxPad.
		SaveMapping("pad b", "Pad B", "uid-b", Mapped("O", new int[] { 0 }));
		StartGame(XBoxPad);
		Frames(2);
		ControllerManager manager = Managers.controllerManager;
		Assert.Equal("Pad B", Assert.Single(manager.CheckForControllerMappings("Pad B", null)).controllerName);
		Assert.Equal("Pad B", Assert.Single(manager.CheckForControllerMappings("Other Pad", "uid-b")).controllerName);
		Assert.Equal(XBoxPad, Assert.Single(manager.CheckForControllerMappings(XBoxPad, "ALL CONTROLLERS")).controllerName);
		Assert.Empty(manager.CheckForControllerMappings("Other Pad", "uid-c"));
		Assert.Equal(2, manager.CheckForControllerMappings("ALL CONTROLLERS", "ALL CONTROLLERS").Count);
	}

	[Fact]
	public void BundledMappingDoesNotReplaceASavedOneForThatPad()
	{
		// This map puts O on button 5. After start the folder still holds only this file, and
		// button 0 no longer joins while button 5 does.
		SaveMapping("my pad", XBoxPad, "", Mapped("O", new int[] { 5 }));
		StartGame(XBoxPad);
		Frames(65);
		Assert.Equal(new string[] { "my pad" }, Directory.GetFiles(MappingFolder()).Select(Path.GetFileName));
		Controller pad = Managers.controllerManager.controllers[0];
		Tap(1, 0);
		Assert.False(pad.active);
		Tap(1, 5);
		Assert.True(pad.active);
	}

	[Fact]
	public void SavedMappingDrivesThePad()
	{
		// O reads button 3 or axis 6. A reads axis 5 inverted. The left stick reads axes 1 and 2,
		// with Y inverted.
		SaveMapping("generic", "Generic Pad", "",
			Mapped("O", new int[] { 3 }, 6), Mapped("A", new int[0], -5),
			Mapped("Left Stick X", new int[0], 1), Mapped("Left Stick Y", new int[0], -2));
		StartGame("Generic Pad");
		Frames(65);
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Controller pad = Managers.controllerManager.controllers[0];

		Axis(1, 1, 0.3f);
		Axis(1, 2, 0.8f);
		Axis(1, 5, -0.7f);
		Frames(1);
		// Axis 2 at 0.8, inverted, gives -0.8 for the stick's y. Axis 5 at -0.7, inverted, reads
		// as 0.7 and presses A, which sets jump here; 0.7 on the same axis reads as -0.7 and
		// releases it.
		Assert.Equal(new Vector2(0.3f, -0.8f), pad.stick1);
		Assert.True(pad.jump);
		Axis(1, 5, 0.7f);
		Frames(1);
		Assert.False(pad.jump);
		Axis(1, 1, 0);
		Axis(1, 2, 0);
		Axis(1, 5, 0);

		// The first press only joins.
		Tap(1, 3);
		Assert.True(pad.active);
		// An axis mapped to a button presses it somewhere between 0.4 and 0.6.
		Axis(1, 6, 0.4f);
		Frames(1);
		Assert.False(pad.fire);
		Axis(1, 6, 0.6f);
		Frames(1);
		Assert.True(pad.fire);
		Axis(1, 6, 0);
		Frames(1);
		// The button and the axis both feed O, so button 3 alone fires too.
		Input.SetKey(Button(1, 3), true);
		Frames(1);
		Assert.True(pad.fire);
	}

	[Fact]
	public void NetworkedFireWaitsForFireOff()
	{
		const string ip = "127.0.0.2";
		StartGame(XBoxPad);
		Frames(65);
		Network.ClientConnect(ip);
		// The RPC creates a networked controller for this client, the only one with networked set.
		Network.ClientRPC(ip, "CreateNetworkedPlayer", "phone");
		Frames(2);
		Controller pad = Managers.controllerManager.controllers.Find(delegate (Controller c) { return c.networked; });
		// The first fireOn only joins the pad and sets waitForFireOff; a second fireOn without a
		// fireOff in between still does not fire.
		Network.ClientRPC(ip, "PlayerControlBtn", "fireOn");
		Frames(2);
		Assert.True(pad.active);
		Assert.True(pad.waitForFireOff);
		Network.ClientRPC(ip, "PlayerControlBtn", "fireOn");
		Frames(2);
		Assert.False(pad.fire);
		// Once fireOff clears the wait, the next fireOn fires within a frame.
		Network.ClientRPC(ip, "PlayerControlBtn", "fireOff");
		Network.ClientRPC(ip, "PlayerControlBtn", "fireOn");
		Frames(1);
		Assert.True(pad.fire);
	}

	[Fact]
	public void CharacterChoiceWrapsBothWaysAndLevelAndGameTypeClamp()
	{
		StartGame(XBoxPad);
		Frames(65);
		Tap(1, 0);
		Frames(20);
		Player player = Managers.playerManager.players[0];
		Assert.Equal(0, player.selector.characterObjId);
		// Right steps back: from the first character to the last.
		Axis(1, 1, 1);
		Frames(4);
		Axis(1, 1, 0);
		Frames(20);
		// Starting at id 0, right steps back and wraps to 1 (Volt); left then steps forward and
		// wraps back to 0 (Blaze).
		Assert.Equal(1, player.selector.characterObjId);
		Assert.Equal("Volt", player.character.characterName);
		Axis(1, 1, -1);
		Frames(4);
		Axis(1, 1, 0);
		Frames(20);
		Assert.Equal(0, player.selector.characterObjId);
		Assert.Equal("Blaze", player.character.characterName);

		MainMenuManager menu = Managers.menuManager;
		// Both 3 and -1 end at 0: the level id is clamped into a range that holds only level 0.
		menu.SetCurrentLevel(3);
		Assert.Equal(0, menu.currentLevelId);
		menu.SetCurrentLevel(-1);
		Assert.Equal(0, menu.currentLevelId);
		GameTypeController gameTypes = Managers.gameTypeController;
		// The game type id clamps too, 7 to 1 and -2 to 0, and the menu's game type object takes
		// that type's material each time.
		gameTypes.SetGameTypeId(7, menu.gameTypeObj);
		Assert.Equal(1, gameTypes.currentGameTypeId);
		Assert.Same(gameTypes.gameTypes[1].mat, menu.gameTypeObj.renderer.sharedMaterial);
		gameTypes.SetGameTypeId(-2, menu.gameTypeObj);
		Assert.Equal(0, gameTypes.currentGameTypeId);
		Assert.Same(gameTypes.gameTypes[0].mat, menu.gameTypeObj.renderer.sharedMaterial);
	}

	[Fact]
	public void SfxPoolRunsDryThenFreesFinishedSources()
	{
		StartGame(XBoxPad);
		Frames(65);
		SfxManager pool = Managers.sfxManager;
		Assert.Equal(pool.maxAudioSources, pool.freeSources.Count);
		List<string> warnings = new List<string>();
		Application.RegisterLogCallback(delegate (string text, string stack, LogType type)
		{
			if (type == LogType.Warning) warnings.Add(text);
		});
		List<Sfx> sfxs = new List<Sfx>();
		// The loop runs maxAudioSources plus one times. With eight sources, for example, the ninth
		// Sfx finds the pool empty, gets no source and logs the warning.
		for (int i = 0; i <= pool.maxAudioSources; i++)
		{
			Sfx sfx = new GameObject("Sfx " + i).AddComponent<Sfx>();
			// A 0.1 s clip lasts about six of the 60 frames a second the tests count, so the 10
			// frames below let every clip finish.
			sfx.startAudioClip = new AudioClip("Beep", 0.1f);
			sfxs.Add(sfx);
		}
		Frames(1);
		Assert.Empty(pool.freeSources);
		Assert.True(sfxs[pool.maxAudioSources - 1].IsPlayingStartAudio());
		Assert.Null(sfxs[pool.maxAudioSources].startAudioSource);
		Assert.Contains("No free audio sources. Increase maxAudioSources?", warnings);

		Frames(10);
		// Finished sources return to the pool, and the Sfx that held one has its reference
		// cleared, so a late Sfx gets a source again.
		Assert.Equal(pool.maxAudioSources, pool.freeSources.Count);
		Assert.Null(sfxs[0].startAudioSource);
		Sfx late = new GameObject("Late Sfx").AddComponent<Sfx>();
		late.startAudioClip = new AudioClip("Beep", 0.1f);
		Frames(1);
		Assert.True(late.IsPlayingStartAudio());
	}

	[Fact]
	public void SfxPlaysAllItsClipsLoopsItsUpdateClipAndIsFreedOnce()
	{
		StartGame(XBoxPad);
		Frames(65);
		SfxManager pool = Managers.sfxManager;
		Sfx all = new GameObject("All").AddComponent<Sfx>();
		// With enableOnStart off, this Sfx plays nothing by itself; QueueSfx with SfxPlayType.all
		// then starts all three of its clips at once. The 10 s clips are still playing when they
		// are checked.
		all.enableOnStart = false;
		all.startAudioClip = new AudioClip("Start", 10);
		all.updateAudioClip = new AudioClip("Update", 10);
		all.destroyAudioClip = new AudioClip("Destroy", 10);
		Sfx beep = new GameObject("Beep").AddComponent<Sfx>();
		beep.startAudioClip = new AudioClip("Beep", 10);
		Frames(1);
		pool.QueueSfx(SfxPlayType.all, all);
		Assert.True(all.IsPlayingStartAudio() && all.IsPlayingUpdateAudio() && all.IsPlayingDestroyAudio());

		// Stopping everything reclaims the sources the effects still hold; each is listed once.
		pool.StopAllSfx();
		Frames(2);
		// Beep's 10 s clip was still playing, yet its source is reclaimed, and the pool ends back
		// at its full count.
		Assert.Null(beep.startAudioSource);
		Assert.Equal(pool.maxAudioSources, pool.freeSources.Count);

		Sfx loop = new GameObject("Loop").AddComponent<Sfx>();
		loop.updateAudioClip = new AudioClip("Hum", 0.1f);
		loop.loopUpdateClip = true;
		// The 0.1 s clip is still heard after 30 frames only because loopUpdateClip repeats it.
		Frames(30);
		Assert.True(loop.IsPlayingUpdateAudio());
	}

	[Fact]
	public void LogPastItsMaximumLengthResets()
	{
		StartGame(XBoxPad);
		Frames(2);
		Managers.logManager.showLog = true;
		Input.SetMousePosition(new Vector3(1250, 700, 0));
		Debug.Log("short line");
		Frames(1);
		Assert.Contains("short line", Screen());
		// A line as long as maximumLogLength pushes the log past its maximum, so the log is
		// cleared: the reset label replaces the earlier short line.
		Debug.Log(new string('x', Managers.logManager.maximumLogLength));
		Frames(1);
		Assert.Contains("label: MAXIMUM LOG LENGTH REACHED. RESET.", Screen());
		Assert.DoesNotContain("short line", Screen());
	}

	[Theory]
	[InlineData("", "scenery", 1)]
	[InlineData("", "character", 1)]
	[InlineData("", "other", 0)]
	[InlineData("sceneryOnly", "scenery", 1)]
	[InlineData("sceneryOnly", "character", 0)]
	[InlineData("playersOnly", "scenery", 0)]
	[InlineData("playersOnly", "tagged", 1)]
	[InlineData("charactersOnly", "tagged", 0)]
	[InlineData("charactersOnly", "character", 1)]
	[InlineData("aliveCharactersOnly", "dead", 0)]
	[InlineData("aliveCharactersOnly", "character", 1)]
	[InlineData("never", "scenery", 0)]
	[InlineData("never", "none", 1)]
	public void ExplosionsFollowTheirFilters(string filter, string target, int expected)
	{
		StartGame(XBoxPad);
		Frames(2);
		GameObject boom = null;
		Engine.LoadAssets(delegate
		{
			boom = new GameObject("Boom");
			boom.AddComponent<ParticleSystem>();
		});
		ProjectileExplosion explosion = new ProjectileExplosion();
		explosion.obj = boom;
		// Each case sets at most one filter. The never case keeps the filters off and sets the
		// chance of exploding to zero.
		explosion.sceneryOnly = filter == "sceneryOnly";
		explosion.playersOnly = filter == "playersOnly";
		explosion.charactersOnly = filter == "charactersOnly";
		explosion.aliveCharactersOnly = filter == "aliveCharactersOnly";
		if (filter == "never") explosion.chanceOfExplosion = 0;
		GameObject shot = new GameObject("Shot");
		Projectile projectile = shot.AddComponent<Projectile>();
		projectile.obj = shot;
		projectile.projectileExplosions = new ProjectileExplosion[] { explosion };

		// none means no hit object; tagged has only the Player tag; character and dead add a
		// Character with 100 or 0 health; other is a plain object.
		GameObject hit = target == "none" ? null : new GameObject("Target");
		if (target == "scenery") hit.layer = LayerMask.NameToLayer("Scenery");
		if (target == "character" || target == "dead" || target == "tagged") hit.tag = "Player";
		if (target == "character" || target == "dead") hit.AddComponent<Character>().health = target == "dead" ? 0 : 100;
		// In the never rows a hit on scenery makes no explosion, while a null hit still makes one.
		projectile.DoExplosion(hit, Vector3.zero, Vector3.up);

		int count = 0;
		foreach (ParticleSystem particles in Object.FindObjectsOfType(typeof(ParticleSystem)))
		{
			// Only clones of the explosion's object, named Boom(Clone), are counted; the original
			// Boom object itself is not counted.
			if (particles.name == "Boom(Clone)") count++;
		}
		Assert.Equal(expected, count);
	}
}

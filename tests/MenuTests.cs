using UnityEngine;
using Xunit;

public class MenuTests : JobTest
{
	[Fact]
	public void OJoinsThenPicksACharacterTheGameTypeAndTheLevel()
	{
		StartGame(XBoxPad);
		Frames(65);
		Tap(1, 0);
		Assert.Equal("Select character", Text("Instruction Text"));
		Assert.Equal("<color=#ff0000> >player1< </color>", Text("Controller Text 1"));

		// Stick right: the other character; O takes it.
		Stick(1, 0);
		Assert.Equal("Volt", Text("Name Text 1"));
		Tap(1, 0, 10);
		Assert.Equal("<color=#ff0000>player1</color> choose game type", Text("Instruction Text"));

		// Stick left: the next game type (time limit); O, then O on the level launches it.
		Stick(-1, 0, 10);
		Tap(1, 0, 10);
		Assert.Equal("<color=#ff0000>player1</color> choose level", Text("Instruction Text"));
		Tap(1, 0, 10);
		Assert.Equal(GameState.loadingLevel, Managers.gameManager.state);
		Assert.Equal("Level 01", Application.loadedLevelName);
		Assert.Equal("Time Limit", Managers.gameTypeController.gameTypes[Managers.gameTypeController.currentGameTypeId].name);
		Assert.Equal("Volt", Player1.character.characterName);
		Assert.StartsWith("Time remaining: ", Text("Scoreboard Text"));
	}

	[Fact]
	public void ALeavesTheSeatToTheAI()
	{
		StartGame(XBoxPad);
		Frames(65);
		Tap(1, 0);
		Tap(1, 1);
		Assert.False(Managers.controllerManager.controllers[0].active);
		Assert.Null(Player1.GetController());
		Assert.Equal("Press <color=lime>'O'</color> to Join", Text("Instruction Text"));
		// The seat no longer holds up the choice of game type.
		Assert.Equal(SelectorState.finished, Player1.selector.state);
	}

	[Fact]
	public void YOpensTheMappingEditorAndUTheOptionsScreen()
	{
		StartGame(XBoxPad);
		Frames(65);
		Tap(1, 0);
		Tap(1, 3);
		Assert.Equal(GameState.controllerMapperEditor, Managers.gameManager.state);
		Assert.Equal("<color=yellow>Microsoft X-Box 360 pad</color>\n", Text("Mapping List"));
		Assert.DoesNotContain("Instruction Text", Screen());

		// A goes back to the menu; U opens the options, which show the version.
		Tap(1, 1);
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Assert.Equal("Select character", Text("Instruction Text"));
		Tap(1, 2);
		Assert.Equal(GameState.optionScreen, Managers.gameManager.state);
		Assert.Equal("OptionsScreen", Application.loadedLevelName);
		Assert.Contains("label: Version: 1.0", Screen());
	}

	[Fact]
	public void MenuQuitsTheGame()
	{
		StartGame(XBoxPad);
		Frames(65);
		Input.SetKey(Button(1, 7), true);
		Frames(1);
		Assert.True(Engine.HasQuit);
	}
}

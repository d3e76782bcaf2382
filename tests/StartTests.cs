using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
	[Fact]
	public void StartsToTheMenuWithAKnownPad()
	{
		StartGame(XBoxPad);
		Frames(70);
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Assert.Contains("Press <color=lime>'O'</color> to Join", Screen());
		// The stored sound volume, 100, is full volume.
		Assert.Equal(1, AudioListener.volume);

		// A manager registering late starts alone: the others keep their pads.
		Controller pad = Managers.controllerManager.controllers[0];
		GameObject.Find("CTRL").AddComponent<AnalyticsManager>();
		Assert.Same(pad, Managers.controllerManager.controllers[0]);
	}
}

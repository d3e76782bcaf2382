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
	}
}

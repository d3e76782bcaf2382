/*
 * Checks the rules of a level in play by driving the menus with pad 1 into a level with a fixed
 * random seed. Each test then sets character, game type, scoreboard and pickup state directly and
 * runs frames so the game's own update code reacts. Player order matters throughout: the first
 * four are the seats, with pad 1 as the first, and the fifth is the level's boss. Assertions read
 * the results back from the managers, the characters and the text meshes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of a level in play: weapons, respawn points, winners and head texts, targets, boss
/// players, pickups and burning.
/// </summary>
public class LevelRuleTests : GameTest
{
	/// <summary>
	/// The player manager's own list, so a player removed by the manager also disappears from it,
	/// as the boss test relies on.
	/// </summary>
	List<Player> players;

	/// <summary>
	/// Pad 1 joins, locks its character, takes the game type and the level, and starts it; the
	/// other three players are AI players (a second pad, if plugged, has not joined) and the level's
	/// boss is the fifth.
	/// </summary>
	void PlayLevel(int gameTypeId = 0, int pads = 1)
	{
		// A fixed seed makes the random choices made during setup and play repeat from run to run.
		Random.seed = 1;
		// Both pads use the Xbox name, so the second one is read through the same mapping but only
		// joins when a test presses its button.
		StartGame(pads == 1 ? new string[] { XBoxPad } : new string[] { XBoxPad, XBoxPad });
		Frames(65);
		// The game type is set directly before the menus are walked, so the last tap starts a
		// level of that type.
		Managers.gameTypeController.SetGameTypeId(gameTypeId);
		// Four O taps, each followed by 12 more frames, walk the menu steps. Then 60 frames pass
		// before the final tap starts the level.
		for (int i = 0; i < 4; i++)
		{
			Tap(1, 0);
			Frames(12);
		}
		Frames(60);
		Tap(1, 0);
		Assert.Equal(GameState.game, Managers.gameManager.state);
		players = Managers.playerManager.players;
	}

	Character Boss()
	{
		// The first boss character in the scene control's list, the one whose player is fifth in
		// the list.
		return Managers.gameManager.sceneControl.bossCharacters[0];
	}

	[Fact]
	public void WeaponSwitchAndRemovalWrapAndEmptyWeaponsGo()
	{
		PlayLevel();
		Character character = players[0].character;
		Assert.Empty(character.weapons);
		// Adding a weapon type the character already holds returns false. The newest weapon, id 1,
		// becomes the active one.
		Assert.True(character.AddWeapon(WeaponType.Flamethrower));
		Assert.True(character.AddWeapon(WeaponType.LightningGun));
		Assert.False(character.AddWeapon(WeaponType.LightningGun));
		Assert.Equal(1, character.activeWeaponId);
		Weapon first = character.weapons[0], second = character.weapons[1];

		// With two weapons and id 1 active, a switch of 2 lands on 0, and a switch of -1 from 0
		// lands back on 1. Only the active weapon's object stays active.
		character.SwitchWeapon(2);
		Assert.Equal(0, character.activeWeaponId);
		Assert.True(first.gameObject.activeSelf);
		Assert.False(second.gameObject.activeSelf);
		character.SwitchWeapon(-1);
		Assert.Same(second, character.GetCurrentWeapon());
		Assert.False(first.gameObject.activeSelf);

		// -1 is the last weapon; the active id wraps back into the shorter list.
		character.RemoveWeapon(-1);
		// Removing the last weapon leaves id 1 pointing past the end of a one-item list, so it
		// wraps to 0 and the first weapon is shown again.
		Assert.Same(first, Assert.Single(character.weapons));
		Assert.Same(first, character.GetCurrentWeapon());
		Assert.True(first.gameObject.activeSelf);

		// Within two frames a weapon with no ammo is removed from the list.
		first.ammo = 0;
		Frames(2);
		Assert.Empty(character.weapons);
		Assert.Null(character.GetCurrentWeapon());
		// Unarmed, it holds no weapon id, and the switch stick leaves it so.
		Assert.Equal(-1, character.activeWeaponId);
		// With no weapons, a switch leaves the id at -1 instead of wrapping.
		character.SwitchWeapon(1);
		Assert.Equal(-1, character.activeWeaponId);
	}

	[Fact]
	public void APadJoiningInPlayTakesAnAIPlayerAndItsPressDoesNotFire()
	{
		PlayLevel(0, 2);
		// Pad 2 is plugged in but has not joined, so the second player is still driven by its AI.
		Controller pad = Managers.controllerManager.controllers[1];
		Character character = players[1].character;
		Assert.False(pad.active);
		Assert.NotNull(character.ai);
		// Holding pad 2's button 0 for 30 frames joins it and removes the AI. The press that joins
		// does not count as fire, even while it is still held.
		Input.SetKey(Button(2, 0), true);
		Frames(30);
		Assert.True(pad.active);
		Assert.Same(pad, players[1].GetController());
		Assert.Null(character.ai);
		Assert.False(pad.fire);
		Assert.False(character.GetCharacterState(PlayerState.firing));
		Input.SetKey(Button(2, 0), false);
		Frames(2);
		// Only a fresh press after the release fires.
		Input.SetKey(Button(2, 0), true);
		Frames(2);
		Assert.True(pad.fire);
		Assert.True(character.GetCharacterState(PlayerState.firing));
	}

	[Fact]
	public void RespawnPointsAvoidLivingCharacters()
	{
		PlayLevel();
		SceneControl scene = Managers.gameManager.sceneControl;
		SpawnPoint[] points = scene.playerSpawnPoints;
		List<Character> characters = new List<Character>();
		for (int i = 0; i < 4; i++) characters.Add(players[i].character);
		// Each character stands 0.2 along x and z from its own spawn point, which is close enough
		// to block it. With all four points blocked, the search on behalf of the scene object
		// finds none.
		for (int i = 0; i < 4; i++) characters[i].transform.position = points[i].transform.position + new Vector3(0.2f, 0, 0.2f);
		Assert.Null(scene.GetRespawnPoint(scene.gameObject, scene.maxRecurseRespawnSearch));
		// A character does not block its own respawn.
		Assert.Same(points[2], scene.GetRespawnPoint(characters[2].gameObject, scene.maxRecurseRespawnSearch));

		// A dead or rag-dolled character no longer blocks its point. Forty random searches find
		// exactly points 1 and 3, the points of those two characters.
		characters[3].health = 0;
		characters[1].SetCharacterState(PlayerState.ragDoll, true);
		HashSet<SpawnPoint> found = new HashSet<SpawnPoint>();
		for (int i = 0; i < 40; i++) found.Add(scene.GetRespawnPoint(scene.gameObject, scene.maxRecurseRespawnSearch));
		Assert.Equal(new HashSet<SpawnPoint> { points[1], points[3] }, found);
	}

	[Fact]
	public void KillLimitGoesToTheFirstPlayerReachingIt()
	{
		PlayLevel(0);
		// Both reach the five-kill limit in the same frames, and the earlier of the two in the
		// list, players[2], is named winner. Only the winner's head text is yellow.
		players[2].character.numOfKills = 5;
		players[3].character.numOfKills = 5;
		Frames(31);
		Assert.Equal(GameTypeState.ending, Managers.gameTypeController.state);
		Assert.Same(players[2], Managers.gameTypeController.winner);
		Assert.Equal("<color=yellow>Kills: 5</color>", players[2].character.headText.text);
		Assert.Equal("Kills: 5", players[3].character.headText.text);
		string board = GameObject.Find("Scoreboard").GetComponent<Scoreboard>().scoreboardText.text;
		Assert.Contains("WINNER!!!", board);
		Assert.Contains("player3", board);
	}

	[Fact]
	public void TimeLimitRanksKillsMinusDeaths()
	{
		PlayLevel(1);
		GameTypeController gameType = Managers.gameTypeController;
		// Scores are kills minus deaths: players[1] has 6 - 2 = 4, players[2] has 7 - 5 = 2 and
		// players[0] has 1 - 0 = 1. So players[1] leads while time remains and still wins when
		// time runs out.
		players[0].character.numOfKills = 1;
		players[1].character.numOfKills = 6;
		players[1].character.numOfDeaths = 2;
		players[2].character.numOfKills = 7;
		players[2].character.numOfDeaths = 5;
		Frames(2);
		Assert.Same(players[1], gameType.winner);
		Assert.Equal("Score: 4", gameType.GetPlayerText(players[1]));
		Assert.Equal("<color=yellow>Score: 4</color>", players[1].character.headText.text);
		Assert.Equal("Score: 2", players[2].character.headText.text);

		// Moving the game type's start time 61 seconds back makes its time limit run out within
		// the next 31 frames.
		gameType.gameTypes[1].startTime -= 61;
		Frames(31);
		Assert.Equal(GameTypeState.ending, gameType.state);
		Assert.Same(players[1], gameType.winner);
	}

	[Fact]
	public void BothLimitsOutOfTimeWithoutAKillGoToTheBestScoreAndTheBlinkEndsShown()
	{
		PlayLevel(1);
		GameTypeController gameType = Managers.gameTypeController;
		Scoreboard board = GameObject.Find("Scoreboard").GetComponent<Scoreboard>();
		// One frame in the blink state hides the scoreboard text. Removing the state shows it at
		// once, without waiting for a frame.
		board.AddState(ScoreboardState.blink);
		Frames(1);
		Assert.False(board.scoreboardText.gameObject.activeSelf);
		board.RemoveState(ScoreboardState.blink);
		Assert.True(board.scoreboardText.gameObject.activeSelf);

		// A kill limit as well, as game types have by default; time runs out before any kill.
		gameType.gameTypes[1].maxKills = 50;
		// The scores become -1 for players[0] and 0 for the other three seats. players[1], the
		// first of those tied on the best score, is named winner.
		players[0].character.numOfDeaths = 1;
		gameType.gameTypes[1].startTime -= 61;
		Frames(31);
		Assert.Equal(GameTypeState.ending, gameType.state);
		Assert.Same(players[1], gameType.winner);
		Assert.Contains("WINNER!!! <color=#0000ff>player2</color>", board.scoreboardText.text);
	}

	[Fact]
	public void ClosestCharactersComeNearestFirstAndSkipTheOutOfPlay()
	{
		PlayLevel();
		// The distances from self are b 1, c 2, a 3 and the boss 4, which gives the nearest-first
		// order b, c, a, boss. Self is left out of the list.
		Character self = players[0].character, a = players[1].character, b = players[2].character, c = players[3].character, boss = Boss();
		self.transform.position = Vector3.zero;
		a.transform.position = new Vector3(3, 0, 0);
		b.transform.position = new Vector3(1, 0, 0);
		c.transform.position = new Vector3(0, 0, -2);
		boss.transform.position = new Vector3(0, 0, 4);
		Assert.Equal(new List<Character> { b, c, a, boss }, Managers.aiManager.FindClosestCharacter(self));

		// A dead, a rag-dolled and a respawning character are all skipped, and an inactive boss is
		// skipped as well.
		a.health = 0;
		b.SetCharacterState(PlayerState.ragDoll, true);
		c.SetCharacterState(PlayerState.respawning, true);
		Assert.Equal(new List<Character> { boss }, Managers.aiManager.FindClosestCharacter(self));
		boss.gameObject.SetActive(false);
		Assert.Empty(Managers.aiManager.FindClosestCharacter(self));
	}

	[Fact]
	public void BossPlayersAreNotHumansAndGoWithTheLevel()
	{
		PlayLevel();
		PlayerManager manager = Managers.playerManager;
		Player boss = players[4];
		Assert.Same(Boss(), boss.character);
		// GetHumanPlayers gives the four seats, whether pad or AI driven, and leaves out the
		// boss's player.
		Assert.Equal(players.GetRange(0, 4), manager.GetHumanPlayers());
		manager.DeleteAllBossPlayers();
		Assert.Equal(4, players.Count);
		Assert.DoesNotContain(boss, players);
		Assert.Equal(players, manager.GetHumanPlayers());
	}

	[Fact]
	public void PickupsRefuseBossesTheDeadAndASecondOfAKind()
	{
		PlayLevel();
		Pickup prefab = GameObject.Find("Pickup Spawner").GetComponent<WeaponSpawner>().pickups[0];
		// Two separate instances of the same pickup prefab, so both are of one kind.
		Pickup pickup = (Object.Instantiate(prefab.gameObject) as GameObject).GetComponent<Pickup>();
		Pickup second = (Object.Instantiate(prefab.gameObject) as GameObject).GetComponent<Pickup>();
		Character taker = players[0].character, dead = players[1].character;
		dead.health = 0;
		// The boss and a character at zero health are refused. The taker is accepted and scaled by
		// scaleAmount from its original scale.
		Assert.False(pickup.TriggerPickup(Boss().collider));
		Assert.False(pickup.TriggerPickup(dead.collider));
		Assert.True(pickup.TriggerPickup(taker.collider));
		Assert.Equal(taker.originalLocalScale * pickup.scaleAmount, taker.transform.localScale);
		// A pickup that is already taken refuses anyone else. A second pickup of the same kind
		// refuses a character that already has one and stays untriggered.
		Assert.False(pickup.TriggerPickup(players[2].character.collider));
		Assert.False(second.TriggerPickup(taker.collider));
		Assert.False(second.IsTriggered());
	}

	Projectile Flame(Character creator)
	{
		// Builds a live flamethrower projectile by hand, with its creator fields set so that its
		// hits are credited to that character.
		GameObject prefab = Managers.weaponManager.GetWeapon(WeaponType.Flamethrower).projectilePrefab.gameObject;
		GameObject obj = Managers.weaponManager.GetProjectile(prefab);
		// Far from everyone, so its end explosion burns nobody.
		obj.transform.position = new Vector3(0, 50, 0);
		Projectile projectile = obj.GetComponent<Projectile>();
		projectile.obj = obj;
		projectile.creator = creator.gameObject;
		projectile.creatorCharacter = creator;
		projectile.spawnTime = Time.time;
		obj.SetActive(true);
		return projectile;
	}

	[Fact]
	public void BurningRenewsAndCreditsItsKillToItsCreator()
	{
		PlayLevel();
		Character victim = players[1].character, first = players[2].character, second = players[3].character;
		// A second flame on a burning victim renews the same effect instead of adding one. The
		// effect's creator becomes the second attacker and its expiry is reset to now plus
		// activeTime.
		Flame(first).DoHit(victim.gameObject);
		PlayerEffect burn = victim.HasPlayerEffect(PlayerEffectType.fire);
		Assert.Same(first, burn.creator);
		Frames(30);
		Flame(second).DoHit(victim.gameObject);
		Assert.Single(victim.playerEffects);
		Assert.Same(burn, victim.HasPlayerEffect(PlayerEffectType.fire));
		Assert.Same(second, burn.creator);
		Assert.Equal(Time.time + burn.activeTime, burn.expireTime);

		int kills = second.numOfKills;
		// With the last damage creator cleared and 0.1 health left, the burn is what kills the
		// victim within two frames. The kill is credited to the burn's current creator.
		victim.lastDamageCreator = null;
		victim.health = 0.1f;
		Frames(2);
		Assert.Equal(1, victim.numOfDeaths);
		Assert.Equal(kills + 1, second.numOfKills);
	}
}

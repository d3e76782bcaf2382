using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The job tests' shared steps: a seeded game and the menu inputs that take pad 1 into a level.
/// </summary>
public abstract class JobTest : GameTest
{
	protected JobTest()
	{
		Random.seed = 1;
	}

	/// <summary>
	/// Pad 1 joins, takes its character, the game type and the level; the level then shows its
	/// loading screen. With aiPlayers false the game's option leaves the seats without a pad out.
	/// </summary>
	protected void JoinAndChooseLevel(bool timeLimit = false, bool aiPlayers = true)
	{
		if (!aiPlayers) PlayerPrefs.SetInt("Ai players", 0);
		StartGame(XBoxPad);
		Frames(65);
		ChooseLevel(timeLimit);
	}

	protected void ChooseLevel(bool timeLimit = false)
	{
		Tap(1, 0);
		Tap(1, 0, 10);
		if (timeLimit) Stick(-1, 0, 10);
		Tap(1, 0, 10);
		Tap(1, 0, 10);
	}

	/// <summary>After the loading screen (1 s) O starts the game.</summary>
	protected void JoinAndPlayLevel(bool timeLimit = false, bool aiPlayers = true)
	{
		JoinAndChooseLevel(timeLimit, aiPlayers);
		Frames(60);
		Tap(1, 0);
	}

	/// <summary>The alert for the unknown pad; a click opens the mapper, another clears its message.</summary>
	protected void OpenTheMapper()
	{
		Frames(65);
		Click(new Vector3(640, 360, 0));
		Frames(1);
		Click(new Vector3(640, 360, 0));
	}

	/// <summary>Runs frames until the condition holds, for at most ten seconds.</summary>
	protected void FramesUntil(System.Func<bool> condition)
	{
		for (int i = 0; i < 600 && !condition(); i++) Frames(1);
	}

	/// <summary>Pad 1's left stick (y up; the mapping inverts axis 2), held, then back at rest.</summary>
	protected void Stick(float x, float y, int frames = 4)
	{
		Axis(1, 1, x);
		Axis(1, 2, -y);
		Frames(frames);
		Axis(1, 1, 0);
		Axis(1, 2, 0);
		Frames(frames);
	}

	protected static Player Player1 { get { return Managers.playerManager.players[0]; } }
	protected static SceneControl Level { get { return Managers.gameManager.sceneControl; } }
	protected static Character Boss { get { return Level.bossCharacters[0]; } }

	protected static List<T> Found<T>() where T : Component
	{
		return new List<T>((T[])Object.FindObjectsOfType(typeof(T)));
	}

	protected static int Count(string objectName)
	{
		int n = 0;
		foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject))) if (go.name == objectName) n++;
		return n;
	}
}

public class LevelTests : JobTest
{
	[Fact]
	public void ALevelSpawnsThePlayersTheAIAndTheBossAfterItsLoadingScreen()
	{
		JoinAndChooseLevel();
		Frames(30);
		Assert.Equal(GameState.loadingLevel, Managers.gameManager.state);
		Assert.Contains("texture Loading Screen 0 0 1280 720", Screen());

		Frames(30);
		Tap(1, 0);
		Assert.Equal(GameState.game, Managers.gameManager.state);
		Assert.Equal("Zapper", Boss.characterName);
		// The boss has its seat among the players too.
		Assert.Equal(5, Level.characters.Count);
		Assert.Contains(Boss, Level.characters);
		// Each player's character starts on its own spawn point (the AI ones have just set off).
		List<SpawnPoint> points = new List<SpawnPoint>(Level.playerSpawnPoints);
		foreach (Player player in Managers.playerManager.GetHumanPlayers())
		{
			Assert.Equal(player == Player1, player.character.ai == null);
			SpawnPoint point = points.Find(p => Vector3.Distance(p.transform.position, player.character.transform.position) < 0.5f);
			Assert.NotNull(point);
			points.Remove(point);
		}
		string screen = Screen();
		Assert.Contains("texture Health #ff0000", screen);
		Assert.Equal(5, screen.Split("texture Health").Length - 1);
		Assert.Contains("Head Text(Clone): Kills: 0", screen);
		Assert.Contains("Scoreboard Text: Kills: 0 / 5", screen);
	}

	[Fact]
	public void ThePlayerRunsTurnsJumpsFiresAndSwitchesWeapons()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		Vector3 start = character.transform.position;
		// Stick up: it turns to run away from the camera (-z).
		Axis(1, 2, -1);
		Frames(60);
		Axis(1, 2, 0);
		Frames(2);
		Assert.True(Vector3.Distance(start, character.transform.position) > 1);
		Assert.True(character.transform.forward.z < -0.95f);

		// The d-pad turns it on the spot.
		Vector3 position = character.transform.position;
		Axis(1, 7, 1);
		Frames(30);
		Axis(1, 7, 0);
		Frames(2);
		Assert.True(character.transform.forward.z > -0.9f);
		Assert.Equal(position, character.transform.position);

		Input.SetKey(Button(1, 1), true);
		Frames(2);
		Input.SetKey(Button(1, 1), false);
		Assert.True(character.rigidbody.velocity.y > 0);

		// Two weapons as the spawners give them: the last one is in hand; O fires it.
		character.AddWeapon(WeaponType.Flamethrower);
		character.AddWeapon(WeaponType.LightningGun);
		Input.SetKey(Button(1, 0), true);
		Frames(10);
		Input.SetKey(Button(1, 0), false);
		Frames(4);
		Assert.Equal(19, character.weapons[1].ammo);

		// Right stick down: the next weapon, round to the first.
		Axis(1, 5, 1);
		Frames(4);
		Axis(1, 5, 0);
		Assert.Equal(WeaponType.Flamethrower, character.GetCurrentWeapon().type);
		Assert.True(character.weapons[0].gameObject.activeSelf);
		Assert.False(character.weapons[1].gameObject.activeSelf);
	}

	[Fact]
	public void AKilledCharacterRagDollsThenRespawnsOnASpawnPoint()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		character.transform.position = new Vector3(0, 0, 3);
		character.lastDamageCreator = Boss;
		character.health = 0;
		Frames(2);
		Assert.Equal(1, character.numOfDeaths);
		Assert.Equal(1, Boss.numOfKills);
		Assert.True(character.GetCharacterState(PlayerState.ragDoll));
		Assert.False(character.collider.enabled);
		Assert.True(character.ragDollParts[0].obj.collider.enabled);
		Assert.Equal(1, Count("Death Effect(Clone)"));
		Assert.DoesNotContain("Head Text", Screen());

		// Five seconds later: back on a spawn point, whole, growing up from flat.
		Frames(5 * 60);
		Assert.False(character.GetCharacterState(PlayerState.ragDoll));
		Assert.Equal(character.startHealth, character.health);
		Assert.Contains(Level.playerSpawnPoints, p => p.transform.position == character.transform.position);
		Assert.True(character.transform.localScale.y < 1);
		Assert.Equal(Vector3.one, character.ragDollParts[0].obj.transform.localScale);
		Frames(30);
		Assert.Equal(1, character.transform.localScale.y);
		Assert.Contains("Head Text(Clone): Kills: 0", Screen());
	}

	/// <summary>Player 1 stands 3 m before the boss, facing it, with a weapon of the type.</summary>
	Character FaceTheBossWith(WeaponType type)
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		character.transform.position = new Vector3(0, 0, -3);
		character.transform.rotation = Quaternion.LookRotation(new Vector3(0, 0, -1));
		character.AddWeapon(type);
		Frames(2);
		return character;
	}

	[Fact]
	public void TheFlamethrowerWarmsUpThenFiresPooledFlamesThatBurnAndExplode()
	{
		Character character = FaceTheBossWith(WeaponType.Flamethrower);
		Weapon weapon = character.GetCurrentWeapon();
		Input.SetKey(Button(1, 0), true);
		Frames(12);
		Assert.Equal(Weapon.WeaponState.warmingUp, weapon.state);
		Assert.Equal(100, weapon.ammo);

		// 0.3 s of warm-up, then a flame every 0.1 s.
		Frames(48);
		Assert.Equal(Weapon.WeaponState.firing, weapon.state);
		Assert.InRange(weapon.ammo, 92, 94);
		Assert.Equal(1, Count("Flame(Clone)"));
		Assert.True(Boss.health < 300);
		Assert.NotNull(Boss.HasPlayerEffect(PlayerEffectType.fire));
		List<WeaponAreaEffect> explosions = Found<WeaponAreaEffect>();
		Assert.NotEmpty(explosions);
		Assert.All(explosions, e => Assert.Equal(character, e.owner));

		// Let go: the flames go back to the pool; the boss burns on for a while.
		Input.SetKey(Button(1, 0), false);
		Frames(40);
		Assert.Equal(Weapon.WeaponState.idle, weapon.state);
		Assert.Equal(0, Count("Flame(Clone)"));
		float health = Boss.health;
		Frames(20);
		Assert.True(Boss.health < health);
	}

	[Fact]
	public void TheLightningGunsBoltHurtsWhatStandsBeforeTheWall()
	{
		Character character = FaceTheBossWith(WeaponType.LightningGun);
		Input.SetKey(Button(1, 0), true);
		Frames(12);
		LightningBolt bolt = Found<LightningBolt>()[0];
		Assert.InRange(bolt.particleSystem.particleCount, 5, 40);
		Assert.Equal(19, character.GetCurrentWeapon().ammo);
		// A point of damage each frame that it crosses the boss.
		Assert.InRange(Boss.health, 285, 295);

		// A switch hides the bolt; turned away from the boss, the reused bolt finds its new target.
		Input.SetKey(Button(1, 0), false);
		Frames(2);
		character.AddWeapon(WeaponType.Flamethrower);
		Frames(2);
		character.transform.rotation = Quaternion.LookRotation(new Vector3(0, 0, 1));
		character.SwitchWeapon(0);
		Frames(40);
		float health = Boss.health;
		Input.SetKey(Button(1, 0), true);
		Frames(12);
		Assert.Same(bolt, Found<LightningBolt>()[0]);
		Assert.Equal(health, Boss.health);
	}

	[Fact]
	public void TheZapperAimsAtThePlayerAndFiresHomingRocketsThatGrow()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		Assert.Equal(character, Boss.ai.attackTarget);
		// Once its head has turned to the player, it fires.
		FramesUntil(() => Found<HomingRocket>().Count > 0);
		HomingRocket rocket = Found<HomingRocket>()[0];
		Assert.Equal(character, rocket.targetCharacter);
		// Its first second it climbs, harmless; then it turns to the player.
		FramesUntil(() => Time.time > rocket.spawnTime + 0.5f);
		Assert.True(rocket.transform.forward.y > 0.99f);
		Assert.False(rocket.collider.enabled);
		float scale = rocket.transform.localScale.x;
		FramesUntil(() => Time.time > rocket.spawnTime + 1.75f);
		Assert.True(rocket.collider.enabled);
		Assert.True(rocket.transform.localScale.x > scale);
		Assert.True(Vector3.Dot(rocket.transform.forward, (character.transform.position - rocket.transform.position).normalized) > 0.5f);
		FramesUntil(() => character.health < character.startHealth);
		Assert.True(character.health < character.startHealth);
	}

	[Fact]
	public void TheFireElementalSetsCharactersNearItOnFire()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		character.transform.position = new Vector3(1, 0, -6);
		Frames(2);
		Assert.NotNull(character.HasPlayerEffect(PlayerEffectType.onFire));
		Assert.Equal(1, Count("On Fire(Clone)"));
		Frames(30);
		Assert.InRange(character.health, character.startHealth - 5, character.startHealth - 1);
	}

	[Fact]
	public void AIPlayersRunForAWeaponThenAttack()
	{
		JoinAndPlayLevel();
		Vector3 spawner = GameObject.Find("Weapon Spawner").transform.position;
		List<Character> ais = Level.characters.FindAll(c => c.ai != null && !c.levelBoss);
		Assert.Equal(3, ais.Count);
		List<float> distances = ais.ConvertAll(c => Vector3.Distance(c.transform.position, spawner));
		Frames(30);
		for (int i = 0; i < ais.Count; i++)
		{
			Assert.Equal(AiState.seekingWeapon, ais[i].ai.state);
			Assert.True(Vector3.Distance(ais[i].transform.position, spawner) < distances[i]);
		}
		System.Predicate<Character> attacking = c => c.weapons.Count == 1 && c.ai.state == AiState.attacking && c.ai.attackTarget != null;
		FramesUntil(() => ais.Exists(attacking));
		Assert.Contains(ais, attacking);
	}

	[Fact]
	public void SpawnersGiveAWeaponAndAPickupAndSpawnAgain()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		Assert.Equal(1, Count("Spawn Indicator(Clone)"));
		Weapon shown = Found<Weapon>().Find(w => w.owner == null);
		Assert.Equal(new Vector3(-3, 0, 0), shown.transform.position);

		character.transform.position = new Vector3(-3, 0, 0);
		Frames(2);
		Assert.Equal(shown.type, character.GetCurrentWeapon().type);
		Assert.False(shown);

		// The scale pickup: half as big again, for ten seconds.
		character.transform.position = new Vector3(3, 0, 0);
		Frames(2);
		Assert.Equal(1.5f, character.transform.localScale.x);
		Assert.False(GameObject.Find("Scale Pickup(Clone)").renderer.enabled);
		character.transform.position = new Vector3(0, 0, 3);
		Frames(10 * 60);
		Assert.Equal(1, character.transform.localScale.x);
		Assert.Contains(Found<Weapon>(), w => w.owner == null);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AGameEndsAtItsLimitShowsTheWinnerAndOGoesBackToTheMenu(bool timeLimit)
	{
		JoinAndPlayLevel(timeLimit, aiPlayers: false);
		if (timeLimit)
		{
			Frames(60 * 60);
		}
		else
		{
			// The player's fifth kill: the boss.
			Player1.character.numOfKills = 4;
			Boss.lastDamageCreator = Player1.character;
			Boss.health = 0;
		}
		Frames(30);
		Assert.Equal(GameTypeState.ending, Managers.gameTypeController.state);
		Player winner = Managers.gameTypeController.winner;
		if (!timeLimit) Assert.Equal(Player1, winner);
		Assert.Contains("WINNER!!! <color=" + Helper.RgbToHtml(winner.color) + ">" + winner.playerId + "</color>", Found<Scoreboard>()[0].scoreboardText.text);

		// O counts after three seconds.
		Frames(3 * 60);
		Tap(1, 0);
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Assert.Null(GameObject.Find("Level 01"));
		Assert.Equal("Select character", Text("Instruction Text"));
	}

	[Fact]
	public void TheInGameMenuPausesContinuesAndLeavesForTheMainMenu()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Tap(1, 7);
		Assert.Equal(GameState.inGameMenu, Managers.gameManager.state);
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("Player Name Text: <color=#ff0000>player1</color>\\nMicrosoft X-Box 360 pad", Screen());
		Assert.Contains("Continue Text: Continue", Screen());

		Tap(1, 0);
		Assert.Equal(GameState.game, Managers.gameManager.state);
		Assert.Equal(1, Time.timeScale);
		Assert.DoesNotContain("Continue Text", Screen());

		// Stick up: the next button, "Menu".
		Tap(1, 7);
		Stick(0, 1, 2);
		Tap(1, 0);
		Assert.Equal(GameState.menu, Managers.gameManager.state);
		Assert.Null(GameObject.Find("Level 01"));
		Assert.Equal("Select character", Text("Instruction Text"));
	}
}

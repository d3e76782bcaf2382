using UnityEngine;

[System.Serializable]
public class GameTypeHelper{
	public string name;
	public float maxTime = 600;
	public int maxKills = 50;

	[HideInInspector]
	public float startTime;
	[HideInInspector]
	public float endTime;
	
	public Material mat;
	public float timeScale = 1;
	public WeaponType[] onlyWeaponTypes;// only spawn weapon of that type
	public bool unlimitedAmmo;
}

/// <summary>
/// Controls the game-type being played
/// Should be attached to a game object on the CTRL prefab
/// </summary>
public class GameTypeController : Manager {
	/// <summary>The state of the game-type</summary>
	public GameTypeState state;
	/// <summary>
	/// The game types that are available
	/// </summary>
	public GameTypeHelper[] gameTypes;
	/// <summary>The id of the current gametype</summary>
	public int currentGameTypeId;
	/// <summary>Pause for X amount of seconds before ending</summary>
	public float endWaitTime = 3f;

	[HideInInspector]
	public Player winner;// the winner of this game-type

	private Scoreboard scoreboard;
	
	private void Start () {
		if (gameTypes.Length < 1){
			Debug.LogWarning("No gameTypes defined!");
			enabled = false;
		}
		state = GameTypeState.idle;
	}
	
	/// <summary>
	/// Prepares gametypes buttons to get it ready to play
	/// </summary>
	/// <param name="id">Gametype id</param>
	/// <param name="gameTypeObj">The button prefab</param>
	public void SetGameTypeId(int id, GameObject gameTypeObj = null){
		// Out-of-range ids are clamped to the first or last game type.
		currentGameTypeId = Mathf.Clamp(id, 0, gameTypes.Length-1);
		if (gameTypeObj != null && gameTypes[currentGameTypeId].mat != null){
			if (gameTypeObj.renderer == null){
				return;
			}
			gameTypeObj.renderer.material = gameTypes[currentGameTypeId].mat;
		}
	}

	/// <summary>
	/// Starts the current game-type
	/// </summary>
	public void Init(){
		winner = null;
		// The winner is cleared even when the controller is disabled for lack of game types.
		if (!enabled) return;

		scoreboard = FindObjectOfType(typeof(Scoreboard)) as Scoreboard;
		if (scoreboard != null){
			scoreboard.SetText("Kills: 0 / " + gameTypes[currentGameTypeId].maxKills);// default text
			scoreboard.RemoveAllStates();
		}else{
			Debug.LogWarning("No scoreboard found!");
		}
		
		// A maxTime of 0 or less means no time limit, so startTime is left untouched.
		if (gameTypes[currentGameTypeId].maxTime > 0)
			gameTypes[currentGameTypeId].startTime = Time.time;
		
		// The game type's time scale stays in force until Stop resets it to 1.
		Time.timeScale = gameTypes[currentGameTypeId].timeScale;
		
		state = GameTypeState.running;

		// An empty onlyWeaponTypes leaves spawners unchanged; otherwise every spawner is
		// restricted and respawns at once.
		if (gameTypes[currentGameTypeId].onlyWeaponTypes.Length > 0){
			WeaponSpawner[] wSpawns = FindObjectsOfType(typeof(WeaponSpawner)) as WeaponSpawner[];
			foreach(WeaponSpawner wSpawn in wSpawns){
				wSpawn.limitedTypes = gameTypes[currentGameTypeId].onlyWeaponTypes;
				wSpawn.ForceRespawn();
			}
		}
	}
	
	/// <summary>
	/// Stop the current game-type
	/// </summary>
	public void Stop(){
		state = GameTypeState.idle;
		Time.timeScale = 1f;// Stop slomo
	}

	/// <summary>
	/// Controls the current running game-type
	/// </summary>
	private void Update () {
		// Checks limits only every 30th frame, so an ending may be noticed up to 29 frames late.
		if ((Time.frameCount % 30) != 0) return;
		
		if (state != GameTypeState.running) return;
		if (Managers.gameManager.sceneControl == null) return;
		if (state == GameTypeState.ending) return;
			
		if (gameTypes[currentGameTypeId].maxTime > 0){
			// Time-limit endings leave winner as last set by OnGUI's highest-score pass.
			if (Time.time > gameTypes[currentGameTypeId].startTime + gameTypes[currentGameTypeId].maxTime){
				gameTypes[currentGameTypeId].endTime = Time.time;
				state = GameTypeState.ending;
				return;
			}
		}
		
		if (gameTypes[currentGameTypeId].maxKills > 0){
			foreach(Player player in Managers.playerManager.players){
				// The first player in list order reaching maxKills wins; ties fall to the earlier
				// player.
				if (player.character.numOfKills >= gameTypes[currentGameTypeId].maxKills){
					winner = player;
					gameTypes[currentGameTypeId].endTime = Time.time;
					state = GameTypeState.ending;
					return;
				}
			}
		}
		
		// Check if all characters has enough ammo
		if (gameTypes[currentGameTypeId].unlimitedAmmo){
			foreach(Character character in Managers.gameManager.sceneControl.characters){
				// A negative activeWeaponId means no weapon is held.
				if (character.activeWeaponId < 0) continue;
				if (character.weapons[character.activeWeaponId] == null) continue;
				character.weapons[character.activeWeaponId].infiniteAmmo = true;
			}
		}
		
	}
	
	/// <summary>
	/// Display scoreboard
	/// </summary>
	private void OnGUI () {
		switch(state){
		case GameTypeState.running:
		{
			Player winner = null;
			if (gameTypes[currentGameTypeId].maxTime > 0){
				// Find player with highest points
				// End game if out of time or scored X amount
				for(int i = 0; i < Managers.playerManager.players.Count; i++){
					// The first player is taken without the null-character and dead-boss checks
					// the later players get.
					if (winner == null){
						winner = Managers.playerManager.players[i];
					}else{
						if (Managers.playerManager.players[i].character == null) continue;
						if (Managers.playerManager.players[i].character.levelBoss && Managers.playerManager.players[i].character.health <= 0) continue;
						// Timed games rank by kills minus deaths, e.g. 7 kills and 3 deaths scores
						// 4.
						if ((Managers.playerManager.players[i].character.numOfKills - Managers.playerManager.players[i].character.numOfDeaths) > (winner.character.numOfKills - winner.character.numOfDeaths)){
							winner = Managers.playerManager.players[i];
						}
					}
				}
				this.winner = winner;
				float timeLeft = gameTypes[currentGameTypeId].startTime + gameTypes[currentGameTypeId].maxTime - Time.time;
				// Fades red to green by fraction of time left, e.g. 150 of 600 secs gives a
				// quarter of the way to green.
				string timeColor = Helper.RgbToHtml(Color.Lerp(Color.red, Color.green, timeLeft / gameTypes[currentGameTypeId].maxTime));
				
				if (scoreboard != null)
					scoreboard.SetText("Time remaining: <color="+timeColor+">" + timeLeft.ToString("f0") + " secs</color>");
			}
			if (gameTypes[currentGameTypeId].maxKills > 0){
				// In kill games a player needs at least one kill to lead; earlier players win
				// ties. Until someone has a kill, a time limit's leader stays the winner.
				winner = null;// find highest score
				for (int i = 0; i < Managers.playerManager.players.Count; i++){
					if (Managers.playerManager.players[i].character.numOfKills < 1) continue;
					if (winner == null){
						winner = Managers.playerManager.players[i];
					}else if (Managers.playerManager.players[i].character.numOfKills > winner.character.numOfKills){
						winner = Managers.playerManager.players[i];
					}
				}
				if (winner != null) this.winner = winner;
				if (winner != null){
					if (scoreboard != null)
						scoreboard.SetText("Kills: " + winner.character.numOfKills + " / " + gameTypes[currentGameTypeId].maxKills + " <color=" + Helper.RgbToHtml(winner.color) + ">(" + winner.character.name + ")</color>");
				}
			}
			break;
		}
		case GameTypeState.ending:// puase for endWaitTime seconds and blink in middle of screen
			if (scoreboard != null){
				scoreboard.SetText("WINNER!!! <color=" + Helper.RgbToHtml(winner.color) + ">" + winner.playerId + "</color>");
				scoreboard.AddState(ScoreboardState.blink);
			}
			// Wait is scaled by timeScale, so a slow-motion game type pauses for less real time.
			if (Time.time > gameTypes[currentGameTypeId].endTime + endWaitTime*Time.timeScale){
				for(int i = 0; i < Managers.playerManager.players.Count; i++){
					if (Managers.playerManager.players[i].GetController() == null) continue;
					// Only a player pressing fire ends the screen, and only the first such player
					// is handled.
					if (!Managers.playerManager.players[i].GetController().fire) continue;
					// Only a human winner picks the next level.
					if (winner.character.ai == null){
						Managers.menuManager.SetLevelChooser(winner);
					}
					Stop();
					Managers.playerManager.players[i].GetController().WaitForFireOff();
					Managers.analyticsManager.EndLevelAnalytics(false, false, false);
					Managers.gameManager.sceneControl.BackToMenu();
					break;
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// Gets the text for both scoreboard and player over-head text
	/// </summary>
	/// <returns>The text to display</returns>
	/// <param name="player">Requested player</param>
	public string GetPlayerText(Player player){
		// Time limit takes priority: a type with both limits shows score, not kills.
		if (gameTypes[currentGameTypeId].maxTime > 0){
			return "Score: " + (player.character.numOfKills - player.character.numOfDeaths);
		}else
		if (gameTypes[currentGameTypeId].maxKills > 0){
			return "Kills: " + player.character.numOfKills;
		}
		return string.Empty;
	}
}

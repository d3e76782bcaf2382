using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Owns one level. It spawns the bosses and players, holds the loading screen until someone presses
/// fire, then draws each fighter's bars and head text.
/// </summary>
public class SceneControl : MonoBehaviour
{
	public List<Character> characters;
	public List<Character> bossCharacters;
	public SpawnPoint[] playerSpawnPoints;
	public float minRespawnDist = 0.5f;
	public int maxRecurseRespawnSearch = 4;
	public Material characterIconMaterial;
	public Camera mainCam;
	public GameObject playerHeadTextObj;
	public Transform domeLight;
	public Texture2D loadingScreen;
	public float loadingScreenTime;
	private float loadingScreenEndTime;
	public Vector2 sceneXZAudioSize;
	public bool showXZAudio = true;
	public AudioSource bgSound;
	
	// Use this for initialization
	void Start ()
	{
		if (Managers.gameManager == null)
		{
			//No game manager yet: load its scene first so the level can be started from Unity directly
			Debug.Log("gameManager NOT found");
			// This object is disabled so that Init and OnGUI do not run while the manager scene
			// loads.
			Application.LoadLevel("00 GameManager");
			gameObject.SetActive(false);
			return;
		}
		Managers.gameManager.RegisterSceneObj(gameObject);
		Managers.TriggerOnNewLevelLoad();
	}

	/// <summary>
	/// Order matters here: bosses come first, then players, then dome lights and music.
	/// </summary>
	public void Init()
	{
		Resources.UnloadUnusedAssets();
		mainCam.enabled = false;
		// Time.time runs at timeScale, so the real-time delay is converted to game time. For
		// example, 4 s at timeScale 0.5 ends 2 game seconds later, which is still 4 real seconds.
		loadingScreenEndTime = Time.time + (loadingScreenTime * Time.timeScale);
		Managers.aiManager.Init();
		// Rebuilt on each Init so bosses from an earlier call are not kept.
		bossCharacters = new List<Character>();

		//Add the level bosses and give them an AI
		Character[] bChars = (Character[])FindObjectsOfType(typeof(Character)); //NOTE: Character will not be seen if set to inactive!
		foreach (Character c in bChars)
		{
			if (!c.levelBoss) continue;
			characters.Add(c);

			Player p = Managers.playerManager.AddBossPlayer();
			p.color = c.color = Color.white;
			p.character = c;
			p.selector = new PlayerSelector();
			p.selector.characterObj = c.gameObject;

			c.ai = Managers.aiManager.CreateCharacterAI(false);
			c.ai.obj = c.gameObject;
			c.ai.character = c;
			
			if (c.ai != null)	
			{
				c.enabled = true;
				c.Init();
				bossCharacters.Add(c);
			}
			else Debug.LogWarning("Could NOT create level boss AI!");
		}

		// Cleared so the list holds only characters added by the loop below. GetRespawnPoint
		// checks these characters for crowding.
		characters.Clear();
		//Spawn the player's chosen characters
		foreach(Player p in Managers.playerManager.players)
		{
			// When the "Ai players" pref is 0, players without an active controller are not
			// spawned at all. Otherwise they spawn and get an AI below.
			if (PlayerPrefs.GetInt("Ai players", 0) == 0) //NOTE: Don't use p.aiPlayer as we want to creat AI for non-foundPlayer dudes (and "Ai players" == true is most important)			
			{
				if (p.GetController() == null) continue;
				if (p.GetController().active == false) continue;
			}

			if (p.character == null)
			{
				Debug.LogWarning("Player without a Character??");
				continue;
			}
			characters.Add(p.character);
			p.character.SetDirection(Vector3.zero);
			bool newAiPlayer = false;

			//For foundPlayers not using a controller or inactive controller, setup character for AI
			if (p.GetController() == null)
			{
				newAiPlayer = true;
			}
			else if (!p.GetController().active)
			{
				newAiPlayer = true;
			}
			//setup ai for when they decide to renenge!
			if (newAiPlayer && p.character.ai == null)
			{
				p.character.ai = Managers.aiManager.CreateCharacterAI(false);
				p.character.ai.obj = p.selector.characterObj;
				p.character.ai.character = p.character;
			}
			p.selector.characterObj.transform.parent = null; //so characters don't move like PlayerSelector when spawn points move?
			if (!p.character.levelBoss)
			{
				// Bosses keep their level-set scale, while player characters are reset to unit
				// scale.
				p.selector.characterObj.transform.localScale = Vector3.one;
			}
			p.selector.characterObj.name = p.playerId.ToString();
			p.selector.characterObj.rigidbody.isKinematic = false;
			p.selector.characterObj.SetActive(true);

			//Respawn player
			//Level boss positions are fixed in the level
			if (!p.character.levelBoss)
			{
				// This object is passed instead of the character, so no character is excluded from
				// the distance check. With no free point, the character stays where its object
				// already was.
				SpawnPoint spawnPoint = GetRespawnPoint(gameObject, maxRecurseRespawnSearch);
				if (spawnPoint != null)
				{
					p.selector.characterObj.transform.position = spawnPoint.transform.position;
					p.selector.characterObj.transform.rotation = spawnPoint.transform.rotation;
					spawnPoint.ColorMeshes(p.color, false);
				}
			}
			//Create the player UI stuff
			if (playerHeadTextObj != null)
			{
				GameObject obj = (GameObject)Instantiate(playerHeadTextObj);
				p.character.headText = obj.GetComponent<TextMesh>();
			}
			// This is null for players driven by AI.
			p.character.controller = p.GetController();
			p.character.enabled = true;
			p.character.Init();

			//Init characters dome light dir
			DomeLightDirection dome = p.character.GetComponent<DomeLightDirection>();
			if (dome != null)
			{
				dome.target = null; //try to get parent dome light dir
				dome.Start();
			}
		}

		//Init all domelight dir to the levels one?
		if (domeLight != null)
		{
			DomeLightDirection[] dlDirs = (DomeLightDirection[])FindObjectsOfType(typeof(DomeLightDirection)); //NOTE: DomeLightDirection will not be seen if set to inactive!
			foreach (DomeLightDirection dld in dlDirs)
			{
				if (!dld.gameObject.activeInHierarchy) continue;
				dld.target = domeLight;
				dld.Init();
			}
		}

		if (bgSound != null)
		{
			bgSound.ignoreListenerVolume = true;
			// musicVolume is a percent, so 80 gives 0.8. Ignoring the listener volume keeps music
			// apart from the global volume.
			bgSound.volume = Managers.gameManager.musicVolume / 100f;
		}
	}
	
	/// <summary>
	/// While loading, this returns early until the minimum time has passed. After that, any
	/// controller's fire press starts the game.
	/// </summary>
	void OnGUI ()
	{
		if (Managers.gameManager.state == GameState.loadingLevel)
		{
			//Draw loading screen and don't make a player select scree yet
			if (loadingScreen != null)
			{
				// Overscan is a percent. A value of 90 gives 0.9, which offsets the image by 5% of
				// the screen on each axis.
				float overscan = PlayerPrefs.GetFloat("Overscan", 100);
				overscan /= 100f;
				float overscanTex = (1.0f - overscan) * 0.5f; //NOTE: Use ratio only to cover entire range of 0 to 1, but worry about this if going for platforms where pillarboxing is an issue!
				GUI.DrawTexture(new Rect(overscanTex * Screen.width, overscanTex * Screen.height, mainCam.pixelWidth, mainCam.pixelHeight), loadingScreen);
			}
			if (Time.time > loadingScreenEndTime)
			{
				foreach (Controller c in Managers.controllerManager.controllers)
				{
					if (c.fire)
					{
						Managers.gameManager.state = GameState.game;
						mainCam.enabled = true;
						Managers.analyticsManager.StartLevelAnalytics();
					}
				}
			}
			else return;
		}
		// Execution falls through in the same call once the state turns to game, so bars already
		// draw on that frame.
		if (Managers.gameManager.state != GameState.game) return;

		//Let's show player's head's stats!
		foreach(Player p in Managers.playerManager.players)
		{
			if (p.character == null) continue;

			// Bosses always get bars. Other players need an active controller unless AI players is
			// on.
			if (!p.character.levelBoss)
			{
				if (Managers.gameManager.aiPlayers == false && p.GetController() == null) continue;
				if (Managers.gameManager.aiPlayers == false && !p.GetController().active) continue;
			}

			// The anchor sits 1.25 collider heights above framePos along the character's up. A
			// 2-unit tall collider puts it 2.5 units up.
			Vector3 framePos = p.character.framePos + p.character.transform.up * (1.25f * p.character.collider.bounds.size.y);

			//Draw health bar
			if (mainCam && p.character.health > 0)
			{
				Vector3 pos = mainCam.WorldToScreenPoint( framePos );
				float w = Screen.width / 20.0f;		
				// Screen y grows upward and GUI y downward, hence Screen.height - pos.y. The
				// full-health width is Screen.width / 20, which is 96 px on a 1920-wide screen.
				Graphics.DrawTexture( new Rect( pos.x - w * 0.5f, Screen.height - pos.y, p.character.health / p.character.startHealth * w, Screen.height / 200.0f), p.character.icon.backgroundTex );
			}
			//Draw ammo bar
			if (mainCam && p.character.health > 0 && Managers.weaponManager != null)
			{
				Weapon w = p.character.GetCurrentWeapon();
				if (Managers.weaponManager.ammoBar != null && w != null && !w.infiniteAmmo)
				{
					Vector3 pos = mainCam.WorldToScreenPoint( framePos );
					float width = Screen.width / 20.0f;		
					float height = Screen.height / 400.0f;
					// AmmoPercent is read as 0 to 100. The offset of two ammo heights equals one
					// health-bar height, so the ammo bar sits right under the health bar.
					Graphics.DrawTexture( new Rect( pos.x - width * 0.5f, Screen.height - pos.y + height * 2, w.AmmoPercent() * 0.01f * width, height), Managers.weaponManager.ammoBar );
				}
			}
			//Draw head texts
			if (p.character.headText != null)
			{
				p.character.headText.gameObject.transform.position = framePos;
				if (p.character.health > 0) p.character.headText.gameObject.SetActive(true);
				else p.character.headText.gameObject.SetActive(false);
				p.character.headText.text = Managers.gameTypeController.GetPlayerText(p);
				if (Managers.gameTypeController.winner == p)
				{
					// The winner's head text is wrapped in a rich text tag so it shows yellow.
					p.character.headText.text = "<color=yellow>" + p.character.headText.text + "</color>";
				}
			}
		}
	}

	//Menu for back to menu button
	public void BackToMenu()
	{
		Managers.gameManager.DestroyRootGameObjects();
		Managers.sfxManager.StopAllSfx(); //NOTE: Destorying GameLevel should destory all SFX under it, but just to be sure!
		Managers.gameManager.state = GameState.menu;
		// The menu takes back its selectors now, while the level's characters still stand until the
		// frame ends; the menu then makes each player a new character at its own selector.
		Managers.menuManager.Hide(true);
	}

	/// <summary>
	/// Picks a random spawn point with no living, non-ragdoll character within minRespawnDist,
	/// ignoring characterObj. Returns null if there is none. recurseLevel only guards against
	/// negative values.
	/// </summary>
	public SpawnPoint GetRespawnPoint(GameObject characterObj, int recurseLevel)
	{
		if (recurseLevel < 0) return null;
		if (playerSpawnPoints.Length == 0)
		{
			Debug.LogWarning("No playerSpawnPoints set!");
			return null;
		}
		if (playerSpawnPoints.Length < 1)
		{
			Debug.LogWarning("No player spawn points set!");
			return null;
		}

		//Find all valid spawn points
		List<SpawnPoint> spawnPoints = new List<SpawnPoint>();
		foreach(SpawnPoint spawnPoint in playerSpawnPoints)
		{
			//skip this point if a character is too close to it
			if (spawnPoint == null) continue;
			bool isSpwnFound = true;
			foreach(Character character in characters)
			{
				if (character == null) continue; //some keep getting destroyed from ragdoll situations I guess
				if (character.gameObject == characterObj) continue;
				// Dead and ragdolled characters do not block a point.
				if (character.health <= 0) continue;

				if (character.GetCharacterState(PlayerState.ragDoll)) continue;

				if (Vector3.Distance(character.gameObject.transform.position, spawnPoint.transform.position) < minRespawnDist)
				{
					isSpwnFound = false;
					break;
				}
			}
			if (isSpwnFound) spawnPoints.Add(spawnPoint);
		}
		if (spawnPoints.Count > 0)
		{
			// The int overload of Random.Range excludes its max, so every free point can be
			// chosen.
			return spawnPoints[Random.Range(0, spawnPoints.Count)];
		}
		return null;
	}
}

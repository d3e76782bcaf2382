/*
 * Runs the main menu and the in-game pause menu. Init rebuilds players, pairs each with a
 * PlayerSelector, spawns preview characters and picks a levelChooser, which is the player whose
 * input drives game type and level choice. Update then acts as a state machine on state: it shows
 * the matching screen, keeps levelChooser on a player with an active controller, runs every
 * selector's ManualUpdate, and moves from choosingCharacters to chooseGameType once every active
 * player has locked a character. Hide, LaunchLevel and the in-game menu methods change
 * Time.timeScale, audio pause and the game state held in Managers.gameManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using OuyaSDK;

public class MainMenuManager : Manager
{
	/// <summary>
	/// Menu phase that Update reads to pick the visible screen and the instruction text;
	/// SetPlayerControllers and Hide(true) reset it to choosingCharacters.
	/// </summary>
	public MainMenuState state;

	/// <summary>
	/// Copied into each selector that Init pairs with a player.
	/// </summary>
	public float delayInputTime = 0.25f;
	/// <summary>
	/// Time.timeScale saved when the pause menu opens and restored by CloseInGameMenu; starting at
	/// 1 means a close before any open restores normal speed.
	/// </summary>
	float timeScale = 1f;

	public PlayerSelector[] playerSelectors;
	public GameObject[] characterObjs;

	/// <summary>
	/// X scale of a stat bar whose stat is at its maximum; see the bar code in
	/// CreateSelectorCharacterObj.
	/// </summary>
	public float maxBarScale = 1f;

	public Player levelChooser;

	public GameObject levelImageObj;
	public int currentLevelId;
	/// <summary>
	/// Indexed by currentLevelId; an entry's mat is shown on levelImageObj and its filename is
	/// loaded by LaunchLevel.
	/// </summary>
	public Level[] levels;

	/// <summary>
	/// Player driving the pause menu; null while the menu is closed.
	/// </summary>
	public Player inGameMenuPlayer;
	public Menu inGameMenu;

	/// <summary>
	/// Distance from the camera passed as z to ScreenToWorldPoint when placing the pause menu.
	/// </summary>
	public float inGameMenuDepth = 1f;

	public GameObject gameTypeObj;

	public TextMesh instructionText;

	public AudioSource menuBgAudio;

	public GameObject playerSelectScreen;
	public GameObject gameTypeAndLevelScreen;

	/// <summary>
	/// Called once the Managers registry is complete, so playerManager is set; SetLevelChooser
	/// ignores the candidate if it has no active controller.
	/// </summary>
	public override void Awake2()
	{
		// Try to use the first available player as levelChooser
		List<Player> controllables = Managers.playerManager.GetHumanPlayers();
		if (controllables.Count > 0)
		{
			SetLevelChooser(controllables[0]);
		}
	}

	public void Init()
	{
		// Reset players
		Managers.controllerManager.DeactivateAllControllers();
		// Players are rebuilt, one per selector, after every controller is deactivated.
		Managers.playerManager.CreatePlayers(Managers.menuManager.playerSelectors.Length);
		
		List<Player> controllables = Managers.playerManager.GetHumanPlayers();
		if (controllables.Count > 0)
		{
			// The chooser is replaced when it has no player id, no controller or an inactive
			// controller; if controllables[0] also lacks an active controller, SetLevelChooser
			// leaves it unchanged.
			if (levelChooser.playerId == OuyaPlayer.none)
			{
				SetLevelChooser(controllables[0]);
			}
			else
			{
				Controller controller = levelChooser.GetController();
				if (controller == null)
				{
					SetLevelChooser(controllables[0]);
				}
				else
				{
					if (controller.active == false)
					{
						SetLevelChooser(controllables[0]);
					}
				}
			}
		}
		
		// Set initial level
		if (levels.Length < 1)
		{
			// With no levels or no level image, the rest of setup (game type, selectors, pause
			// menu, music) is skipped.
			Debug.LogWarning("No levels defined!");
			return;
		}
		if (levelImageObj == null)
		{
			Debug.LogWarning("No levelImageObj set!");
			return;
		}
		// SetCurrentLevel only swaps the material when the id changes, so if currentLevelId is
		// already 0 the material stays as it is.
		SetCurrentLevel(0);
		
		// Set initial gametype
		Managers.gameTypeController.SetGameTypeId(0, gameTypeObj);
		
		if (characterObjs.Length < 1)
		{
			Debug.LogWarning("No selectable characters set!");
		}
		else
		{
			// Players are paired with selectors by index. For example, with 4 selectors and 3
			// players, selectors 0 to 2 are linked and selector 3 is left unpaired.
			int amountOfPlayersPlusAI = Managers.playerManager.players.Count;
			
			for (int i = 0; i < playerSelectors.Length; i++)
			{
				if (i < amountOfPlayersPlusAI)
				{
					Player player = Managers.playerManager.players[i];
					player.selector = playerSelectors[i];
					player.selector.delayInputTime = delayInputTime;
				}
			}
			
			foreach(Player player in Managers.playerManager.players)
			{
				if (player.selector == null)
				{
					continue;
				}
				if (player.selector.characterObj == null)
				{
					// Spawns a preview from the selector's stored characterObjId; players without
					// a selector are skipped.
					CreateSelectorCharacterObj(player, player.selector.characterObjId);
				}
			}
		}
		
		SetPlayerControllers();
		
		// Also restores Time.timeScale and unpauses audio.
		CloseInGameMenu();

		if (menuBgAudio != null)
		{
			menuBgAudio.ignoreListenerVolume = true;
			// musicVolume is on a 0–100 scale: 50 gives 0.5. ignoreListenerVolume keeps this
			// source independent of AudioListener.volume.
			menuBgAudio.volume = Managers.gameManager.musicVolume / 100f;
		}

		// reset player0
		levelChooser.playerId = OuyaPlayer.none;
	}

	/// <summary>
	/// Only a player with an active controller can become chooser; otherwise the current chooser
	/// stays. The chooser's selector label becomes its id between "&gt;" and "&lt;" in its colour.
	/// Update calls this every frame, which keeps that label refreshed.
	/// </summary>
	public void SetLevelChooser(Player player)
	{
		if (player.GetController() == null)
		{
			return;
		}
		if (player.GetController().active == false)
		{
			return;
		}
		levelChooser = player;

		// Play cool effect
		if (player != null && player.selector != null && player.selector.controllerText != null)
		{
			player.selector.controllerText.text = "<color=" + Helper.RgbToHtml(player.color) + "> >" + player.playerId.ToString() + "< </color>";
		}
	}

	public void SetPlayerControllers()
	{
		// Every selector is first reset to an "AI" label and the chooseCharacter state, then
		// relinked below.
		foreach (PlayerSelector selector in playerSelectors)
		{
			if (selector.controllerText != null)
			{
				selector.controllerText.text = "AI";
			}
			selector.state = SelectorState.chooseCharacter;
		}

		// Show 'Join'
		if (playerSelectors[0].controllerText != null)
		{
			if (Managers.controllerManager.controllers.Count > 0)
			{
				// Only the first selector shows "Join", and only when at least one controller is
				// known.
				playerSelectors[0].controllerText.text = "<color=orange>Join</color>";
			}
		}

		// Index of the next free selector. It advances only when a player gets a Character, so a
		// selector lacking one is handed to the next player too. For example, if player 0's
		// selector has no characterObj, player 1 also receives selector 0.
		int p = 0;


		for (int c = 0; c < Managers.playerManager.players.Count; c++ )
		{
			if (p > playerSelectors.Length - 1)
			{
				break;
			}
			Player player = Managers.playerManager.players[c];
			if (player == null)
			{
				continue;
			}

			player.selector = playerSelectors[p];
			if (player.selector.controllerText != null)
			{
				// Show controllers in use
				if (player.IsConnected())
				{
					// The chooser's plain label is overwritten straight away by SetLevelChooser
					// with the ">id<" form.
					player.selector.controllerText.text = "<color=" + Helper.RgbToHtml(player.color) + ">" + player.playerId.ToString() + "</color>";
					if (levelChooser == player)
					{
						SetLevelChooser(player);
					}
				}
				else if (player.GetController() != null && player.GetController().active == false)
				{
					player.selector.controllerText.text = "<color=orange>Join</color>";
				}
			}

			if (player.selector.characterObj == null)
			{
				Debug.LogWarning("player selector has no characterObj set!");
				continue;
			}

			player.character = player.selector.characterObj.GetComponent<Character>();
			if (player.character == null)
			{
				Debug.LogWarning("Player characterObj has no Character component!");
				continue;
			}
			p++;
		}
		state = MainMenuState.choosingCharacters;
	}

	/// <summary>
	/// Clamps into the levels range: with 5 levels, 7 becomes 4 and -1 becomes 0.
	/// </summary>
	public void SetCurrentLevel(int id)
	{
		int oldId = currentLevelId;
		currentLevelId = Mathf.Clamp(id, 0, levels.Length - 1);
		if (currentLevelId != oldId)
		{
			levelImageObj.renderer.material = levels[currentLevelId].mat;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Each frame both screens follow state; activeSelf is checked so SetActive runs only on a
		// change.
		if (state == MainMenuState.choosingCharacters)
		{
			if (playerSelectScreen.activeSelf == false)
			{
				playerSelectScreen.SetActive(true);
			}
			if (gameTypeAndLevelScreen.activeSelf == true)
			{
				gameTypeAndLevelScreen.SetActive(false);
			}
		}
		if (state == MainMenuState.chooseGameType || state == MainMenuState.chooseLevel)
		{
			if (playerSelectScreen.activeSelf == true)
			{
				playerSelectScreen.SetActive(false);
			}
			if (gameTypeAndLevelScreen.activeSelf == false)
			{
				gameTypeAndLevelScreen.SetActive(true);
			}
		}

		// Everything below runs only while the game is in the main menu.
		if (Managers.gameManager.state == GameState.mainMenu)
		{
			// Count active players
			int activePlayers = 0;
			foreach (Controller controller in Managers.controllerManager.controllers)
			{
				if (controller.active == true)
				{
					activePlayers++;
				}
			}
			// Controllers exist but none is active: show the join prompt, grey both pickers and
			// return early, so no selector updates that frame. With no controllers at all, the
			// code falls through.
			if (activePlayers == 0 && Managers.controllerManager.controllers.Count > 0)
			{
				instructionText.text = "Press <color=lime>'O'</color> to Join";
				Managers.menuManager.gameTypeObj.renderer.material.color = Color.gray;
				Managers.menuManager.levelImageObj.renderer.material.color = Color.gray;
				return;
			}
			// With a single active controller, its player always becomes chooser.
			if (activePlayers == 1)
			{
				foreach (Controller controller in Managers.controllerManager.controllers)
				{
					if (controller.active == true)
					{
						Player player = Managers.playerManager.FindPlayerByController(controller);
						if (player != null)
						{
							SetLevelChooser(player);
						}
						break;
					}
				}
			}

			// Make sure levelChooser has a valid controller
			if (levelChooser.playerId == OuyaPlayer.none)
			{
				List<Player> controllables = Managers.playerManager.GetHumanPlayers();
				foreach (Player player in controllables)
				{
					Controller controller = player.GetController();
					if (controller == null)
					{
						continue;
					}
					if (controller.active == false)
					{
						continue;
					}
					SetLevelChooser(player);
					break;
				}
			}
			else
			{
				SetLevelChooser(levelChooser);
			}

			foreach (Player player in Managers.playerManager.players)
			{
				if (player.selector == null)
				{
					continue;
				}
				if (player.selector.characterObj == null)
				{
					CreateSelectorCharacterObj(player, player.selector.characterObjId);
				}

				// Swtich characters every 3 seconds
				int switchInterval = Application.targetFrameRate * 3;
				if (Time.frameCount % switchInterval == 0)
				{
					SwitchMenuCharacterAnimation(player.selector);
				}

				Controller controller = player.GetController();
				if (controller == null)
				{
					continue;
				}
				// Inactive players still get a preview and animation above, but no input handling
				// or highlights.
				if (controller.active == false)
				{
					// Don't let inactive controllers pick a character
					continue;
				}

				// Show mode and level for the current level chooser
				if (player == levelChooser)
				{
					// Show gametype selector highlighted?
					Color gameTypeColor;
					if (player.selector.state == SelectorState.chooseGameType)
					{
						gameTypeColor = Color.white;
					}
					else
					{
						gameTypeColor = Color.gray;
					}
					gameTypeObj.renderer.material.color = gameTypeColor;

					// Show level selector highlighted?
					Color levelImageColor;
					if (player.selector.state == SelectorState.chooseLevel)
					{
						levelImageColor = Color.white;
					}
					else
					{
						levelImageColor = Color.gray;
					}
					levelImageObj.renderer.material.color = levelImageColor;
				}

				player.selector.ManualUpdate(player);
			}

			// Only players with a selector and an active controller must be in
			// lockCharacterSelection or finished. With none active, the flag stays true. The phase
			// advances only on a frame where the chooser's fire is not held.
			if (state == MainMenuState.choosingCharacters)
			{
				gameTypeObj.renderer.material.color = levelImageObj.renderer.material.color = Color.gray;

				// go to next mode? check if everyone is out of characters selection
				bool allPlayersSelected = true;
				foreach (Player player in Managers.playerManager.players)
				{
					if (player.selector == null)
					{
						continue;
					}
					if (player.GetController() == null)
					{
						continue;
					}
					if (player.GetController().active == false)
					{
						continue;
					}
					if (player.selector.state != SelectorState.lockCharacterSelection && player.selector.state != SelectorState.finished)
					{
						allPlayersSelected = false;
						break;
					}
				}
				if (allPlayersSelected == true && levelChooser != null)
				{
					Controller controller = levelChooser.GetController();
					if (controller != null)
					{
						if (controller.fire == false)
						{
							levelChooser.selector.state = SelectorState.chooseGameType;
							state = MainMenuState.chooseGameType;

							gameTypeObj.renderer.material.color = Color.white;
						}
					}
				}
			}
			if (state == MainMenuState.chooseLevel)
			{
				levelImageObj.renderer.material.color = Color.white;
			}

			// Update instruction text
			if (instructionText != null)
			{
				// Game type and level prompts name the chooser by id in its colour.
				string colour = "<color=" + Helper.RgbToHtml(levelChooser.color) + ">";

				switch (state)
				{
					case MainMenuState.choosingCharacters:
						instructionText.text = "Select character";
						break;
					case MainMenuState.chooseGameType:
						instructionText.text = colour + levelChooser.playerId + "</color> choose game type";
						break;
					case MainMenuState.chooseLevel:
						instructionText.text = colour + levelChooser.playerId + "</color> choose level";
						break;
				}
			}
		}
	}

	/// <summary>
	/// Clears the Run, Fire and Jump bools, then sets one picked at random. Fire starts the active
	/// weapon's firing animation and any other pick stops it. Weapons are touched only when the
	/// character has weapons and activeWeaponId is not -1.
	/// </summary>
	void SwitchMenuCharacterAnimation(PlayerSelector selector)
	{
		if (selector.characterObj == null)
		{
			return;
		}
		Character character = selector.characterObj.GetComponent<Character>();
		if (character != null)
		{
			Animator animator = character.gameObject.GetComponent<Animator>();
			if (animator != null)
			{
				string[] animations = { "Run", "Fire", "Jump", string.Empty };
				foreach (string animation in animations)
				{
					if (animation == string.Empty)
					{
						continue;
					}
					animator.SetBool(animation, false);
				}
				string theAnim = animations[UnityEngine.Random.Range(0, animations.Length-1)];
				if (theAnim != string.Empty)
				{
					animator.SetBool(theAnim, true);
				}
					
				// If fire --> activate fire onAnimatorFire on any active weapons
				if (theAnim == "Fire")
				{
					if (character.weapons.Count > 0 && character.activeWeaponId != -1)
					{
						character.weapons[character.activeWeaponId].StartFiringAnimation();
					}
				}
				else
				{
					// Make sure OnAnimatorFire is false
					if (character.weapons.Count > 0 && character.activeWeaponId != -1)
					{
						character.weapons[character.activeWeaponId].StopFiringAnimation();
					}
				}
			}
		}

	}

	/// <summary>
	/// Hide() disables the cloth components, marks every selector finished and deactivates this
	/// object. Hide(true) re-enables them and rebuilds the selector state before activating.
	/// </summary>
	public void Hide(bool show = false)
	{
		InteractiveCloth[] cloths = gameObject.GetComponentsInChildren<InteractiveCloth>();
		if (show == false)
		{
			foreach (InteractiveCloth cloth in cloths)
			{
				cloth.enabled = false;
			}
			foreach (PlayerSelector playerSelector in playerSelectors)
			{
				playerSelector.state = SelectorState.finished;
			}
		}
		else
		{
			foreach (InteractiveCloth cloth in cloths)
			{
				cloth.enabled = true;
			}
			// Relinks selectors first; the loop below then expects every player to have a selector
			// and a character.
			SetPlayerControllers();
			foreach(Player player in Managers.playerManager.players)
			{
				player.selector.state = SelectorState.chooseCharacter;
				SetBgFlagColor(player);
				// Preview is white unless the player's controller is active, in which case it
				// takes the player's colour.
				player.character.SetPlayerColor(Color.white);
				if (player.GetController() != null)
				{
					if (player.GetController().active == true)
					{
						player.character.SetPlayerColor(player.color);
					}
				}
				SwitchMenuCharacterAnimation(player.selector);
				Controller controller = player.GetController();
				if (controller != null)
				{
					if (controller.active == true)
					{
						// Active controllers get WaitForFireOff; players without an active
						// controller are marked finished.
						controller.WaitForFireOff();
					}
					else
					{
						player.selector.state = SelectorState.finished;
					}
				}
				else
				{
					player.selector.state = SelectorState.finished;
				}

				// Select a new level chooser?
				bool selectNewLevelSelector = false;
				// Checked for each player in turn. Once a valid chooser is found, later iterations
				// keep it.
				if (levelChooser.playerId == OuyaPlayer.none)
				{
					selectNewLevelSelector = true;
				}
				else if (levelChooser.GetController() == null)
				{
					selectNewLevelSelector = true;
				}
				else if (levelChooser.GetController().active == false)
				{
					selectNewLevelSelector = true;
				}
				
				if (selectNewLevelSelector == true)
				{
					// Try to use the first available player as levelchooser
					List<Player> controllables = Managers.playerManager.GetHumanPlayers();
					foreach (Player controllablePlayer in controllables)
					{
						Controller chooserController = controllablePlayer.GetController();
						if (chooserController == null)
						{
							continue;
						}
						if (chooserController.active == false)
						{
							continue;
						}
						SetLevelChooser(controllablePlayer);
						break;
					}
				}

				if (player.selector.bgObj != null)
				{
					InteractiveCloth bgObjFlagCloth = player.selector.bgObj.GetComponent<InteractiveCloth>();
					if (bgObjFlagCloth != null)
					{
						bgObjFlagCloth.enabled = true;
					}
				}

				if (player.GetController() != null && player.GetController().active == true)
				{
					player.selector.controllerText.text = "<color=" + Helper.RgbToHtml(player.color) + ">" + player.playerId.ToString() + "</color>";
				}
				}
			
			// Stops the game type, returns to character choice and restarts the interface camera's
			// music if it stopped.
			Managers.gameTypeController.Stop();
			state = MainMenuState.choosingCharacters;

			// Make sure background music is playing
			AudioSource camAudioSource = Managers.gameManager.interfaceCam.gameObject.GetComponent<AudioSource>();
			if (camAudioSource != null)
			{
				if (camAudioSource.isPlaying == false)
				{
					camAudioSource.Play();
				}
			}
		}
		// Applied last in both branches.
		gameObject.SetActive(show);
	}

	/// <summary>
	/// Parents the preview under characterPos with an identity local transform, disables its
	/// Character and makes its rigidbody kinematic so physics does not move it. Without
	/// characterPos, it is hidden, moved to the origin and parented under this manager.
	/// </summary>
	public void SetSelectorCharacterObj(Player player)
	{
		if (player.selector == null)
		{
			return;
		}
		if (player.selector.characterObj == null)
		{
			return;
		}

		if (player.selector.characterPos == null)
		{
			player.selector.characterObj.SetActive(false);
			player.selector.characterObj.transform.position = Vector3.zero;
			player.selector.characterObj.transform.parent = this.transform;
			return;
		}

		player.selector.characterObj.transform.parent = player.selector.characterPos;
		player.selector.characterObj.transform.localPosition = Vector3.zero;
		player.selector.characterObj.transform.localRotation = Quaternion.identity;
		player.selector.characterObj.transform.localScale = Vector3.one;
		if (player.character != null)
		{
			player.character.enabled = false;
		}
		// make rigidbody kinematic
		if (player.selector.characterObj.rigidbody != null)
		{
			player.selector.characterObj.rigidbody.isKinematic = true;
		}
	}
	
	public void CreateSelectorCharacterObj(Player player, int id)
	{
		if (player.GetController() == null)
		{
			// Players without a controller get a random prefab.
			id = UnityEngine.Random.Range(0, characterObjs.Length);
		}
		// Wraps the id into range: with 3 prefabs, -1 becomes 2 and 4 becomes 1.
		id = Mathf.FloorToInt(Mathf.Repeat(id, characterObjs.Length));

		PlayerSelector selector = player.selector;

		selector.characterObj = Instantiate(characterObjs[id]) as GameObject;
		SetSelectorCharacterObj(player);
		player.character = selector.characterObj.GetComponent<Character>();
		if (player.character != null)
		{
			Controller controller = player.GetController();

			player.character.color = player.color;
			// Colour is assigned before Init, and SetPlayerColor then shows white unless the
			// controller is active.
			player.character.Init();
			if (controller == null)
			{
				player.character.SetPlayerColor(Color.white);
			}
			else
			{
				if (controller.active == false)
				{
					player.character.SetPlayerColor(Color.white);
				}
				else
				{
					player.character.SetPlayerColor(player.character.color);
				}
			}
			// Each preview gets one random weapon, and its Character is disabled so it runs no
			// game logic.
			player.character.AddWeapon(Managers.weaponManager.GetRandomType());
			player.character.enabled = false;
			if (selector.characterObj.rigidbody != null)
			{
				selector.characterObj.rigidbody.isKinematic = true;
			}
			
			// Set health, speed and weight bars
			if (player.selector.healthBar != null)
			{
				float maxHealth = 1000f;
				// Health is scaled against 1000, speed against 4 and weight against 1: with
				// maxBarScale 1, health 500 gives an x scale of 0.5 and moveSpeed 2 gives 0.5.
				float barScaleX = maxBarScale * (player.character.health / maxHealth);
				Vector3 healthBarScale = player.selector.healthBar.localScale;
				healthBarScale.x = barScaleX;
				player.selector.healthBar.localScale = healthBarScale;
			}
			if (player.selector.speedBar != null)
			{
				float maxSpeed = 4f;
				float barScaleX = maxBarScale * (player.character.moveSpeed / maxSpeed);
				Vector3 speedBarScale = player.selector.speedBar.localScale;
				speedBarScale.x = barScaleX;
				player.selector.speedBar.localScale = speedBarScale;
			}
			if (player.selector.weightBar != null)
			{
				float maxWeight = 1f;
				float barScaleX = maxBarScale * (player.character.baseWeight / maxWeight);
				Vector3 weightBarScale = player.selector.weightBar.localScale;
				weightBarScale.x = barScaleX;
				player.selector.weightBar.localScale = weightBarScale;
			}
			if (player.selector.nameText != null)
			{
				player.selector.nameText.text = player.character.characterName;
			}
		}
		else
		{
			Debug.LogWarning("No character component found?!");
		}
		SetBgFlagColor(player);
	}

	/// <summary>
	/// Needs a selector, a bgObj and its renderer, and reads player.character.color. Particles
	/// restart with the character colour, or white without a controller. The renderer turns grey,
	/// then the player colour if the controller is active, and "_Sc" mirrors the result.
	/// </summary>
	public void SetBgFlagColor(Player player)
	{
		if (player.selector == null)
		{
			return;
		}
		if (player.selector.bgObj == null)
		{
			return;
		}
		if (player.selector.bgObj.renderer == null)
		{
			return;
		}
		Color particleColor = player.character.color;
		if (player.GetController() == null)
		{
			particleColor = Color.white;
		}

		if (player.selector.bgObj.particleSystem != null)
		{
			ParticleSystem[] pslist = player.selector.bgObj.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem ps in pslist)
			{
				ps.startColor = particleColor;
				ps.Stop();
				ps.Play();
			}
		}
		
		if (player.selector.bgObj.renderer.material == null)
		{
			return;
		}
		
		if (player.selector.bgObj != null)
		{
			// The renderer was checked non-null above, so this branch always sets grey.
			if (player.selector.bgObj.renderer != null)
			{
				player.selector.bgObj.renderer.material.color = Color.gray;
			}
			else if (player.selector.bgObj.particleSystem != null)
			{
				ParticleSystem[] pslist = player.selector.bgObj.GetComponentsInChildren<ParticleSystem>();
				foreach (ParticleSystem ps in pslist)
				{
					ps.startColor = Color.white;
					ps.Stop();
					ps.Play();
				}
			}
		}
		if (player.GetController() != null)
		{
			if (player.GetController().active == true)
			{
				player.selector.bgObj.renderer.material.color = player.color;
			}
		}
		// Shaders exposing "_Sc" get the same colour as the material.
		if (player.selector.bgObj.renderer.material.HasProperty("_Sc"))
		{
			player.selector.bgObj.renderer.material.SetColor("_Sc", player.selector.bgObj.renderer.material.color);
		}
	}

	/// <summary>
	/// Clears the preview animation bools, hides the menu, sets loadingLevel and loads the current
	/// level's scene by filename.
	/// </summary>
	public void LaunchLevel()
	{
		foreach (Player player in Managers.playerManager.players)
		{
			if (player.selector == null)
			{
				continue;
			}
			if (player.selector.characterObj == null)
			{
				continue;
			}
			Animator animator = player.selector.characterObj.GetComponent<Animator>();
			if (animator == null)
			{
				continue;
			}
			string[] animations = { "Run", "Fire", "Jump", string.Empty };
			foreach (string animation in animations)
			{
				if (animation == string.Empty)
				{
					continue;
				}
				animator.SetBool(animation, false);
			}
		}
		Hide();
		Managers.gameManager.state = GameState.loadingLevel;
		Application.LoadLevel(levels[currentLevelId].filename);
	}

	/// <summary>
	/// Needs a menu root, a player, the game state and at least one button. It freezes time and
	/// pauses audio until CloseInGameMenu.
	/// </summary>
	public void LaunchInGameMenu(Player player)
	{
		if (inGameMenu.menuRootObj == null)
		{
			return;
		}
		if (player == null)
		{
			return;
		}
		if (Managers.gameManager.state != GameState.game)
		{
			return;
		}
		if (inGameMenu.menuButtons.Length < 1)
		{
			Debug.LogWarning("No menuButtons defined in menu!");
			return;
		}
		timeScale = Time.timeScale;
		Time.timeScale = 0f;

		inGameMenu.currentButtonId = 0;
		Managers.gameManager.state = GameState.inGameMenu;
		inGameMenuPlayer = player;
		// Set menu position
		if (Managers.gameManager.sceneControl != null)
		{
			Camera cam = Managers.gameManager.sceneControl.mainCam;
			float overscan = Managers.gameManager.overscan;
			// With overscan 10, fillRatio is 0.9 and xOverscan is 0.45. The root is placed 0.45 of
			// the screen width right of centre and 0.45 of the height above it, at
			// inGameMenuDepth.
			float fillRatio = 1f - (overscan/100);

			float xOverscan = fillRatio * 0.5f;
			Vector3 topLeft = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth / 2 + xOverscan * Screen.width, cam.pixelHeight / 2 + xOverscan * Screen.height, inGameMenuDepth));
			inGameMenu.menuRootObj.transform.position = topLeft;

			inGameMenu.menuRootObj.transform.rotation = cam.transform.rotation;
		}
		inGameMenu.menuRootObj.SetActive(true);

		if (inGameMenu.playerName != null)
		{
			inGameMenu.playerName.text = "<color=" + Helper.RgbToHtml(inGameMenuPlayer.color) + ">" + inGameMenuPlayer.playerId + "</color>\n" + inGameMenuPlayer.GetController().name;
		}
		AudioListener.pause = true;
	}

	/// <summary>
	/// Closes the menu if its root, player or game state is gone. Another active player pressing
	/// menu takes control; clearing that player's flag consumes the press.
	/// </summary>
	public void UpdateInGameMenu()
	{
		if (inGameMenu.menuRootObj == null)
		{
			CloseInGameMenu();
			return;
		}
		if (inGameMenuPlayer == null)
		{
			CloseInGameMenu();
			return;
		}
		if (Managers.gameManager.state != GameState.inGameMenu)
		{
			CloseInGameMenu();
			return;
		}
		foreach (Player player in Managers.playerManager.players)
		{
			if (player == inGameMenuPlayer)
			{
				continue;
			}
			if (player.GetController() == null)
			{
				continue;
			}
			if (player.GetController().active == false)
			{
				continue;
			}
			if (player.GetController().menu == false)
			{
				continue;
			}
			
			player.GetController().menu = false;
			inGameMenuPlayer = player;
			if (inGameMenu.playerName != null)
			{
				inGameMenu.playerName.text = player.playerId + "\n" + player.GetController().name;
			}
			break;
		}

		Controller controller = inGameMenuPlayer.GetController();
		// Moves one button per frame while a stick or dpad axis passes its dead zone; the clamp
		// keeps the id within the buttons.
		if (controller.stick1.y > controller.stick1DeadZone || controller.dpad.y > controller.dpadDeadZone || controller.stick2.y > controller.stick2DeadZone)
		{
			inGameMenu.currentButtonId += 1;
		}
		if (controller.stick1.y < -controller.stick1DeadZone || controller.dpad.y < -controller.dpadDeadZone || controller.stick2.y < -controller.stick2DeadZone)
		{
			inGameMenu.currentButtonId -= 1;
		}
		inGameMenu.currentButtonId = Mathf.Clamp(inGameMenu.currentButtonId, 0, inGameMenu.menuButtons.Length - 1);
		// Fire runs the selected button's action; continueGame restores the game state, and
		// goToMenu ends analytics and returns to the menu.
		if (controller.fire == true)
		{
			switch (inGameMenu.menuButtons[inGameMenu.currentButtonId].action)
			{
				case MenuButtonAction.continueGame:
					CloseInGameMenu();
					Managers.gameManager.state = GameState.game;
					return;
				case MenuButtonAction.goToMenu:
					CloseInGameMenu();
					Managers.analyticsManager.EndLevelAnalytics(true, false, false);
					Managers.gameManager.sceneControl.BackToMenu();
					return;
			}
			
		}
		
		
		// The selected button background is fully opaque and the others are at half alpha.
		for (int i = 0; i < inGameMenu.menuButtons.Length; i++)
		{
			MenuButton menuButton = inGameMenu.menuButtons[i];
			if (menuButton == null)
			{
				continue;
			}
			if (menuButton.buttonBG == null)
			{
				continue;
			}
			if (menuButton.buttonBG.renderer == null)
			{
				continue;
			}
			if (menuButton.buttonBG.renderer.material == null)
			{
				continue;
			}
			Color color = menuButton.buttonBG.renderer.material.color;
			color.a = 0.5f;
			if (i == inGameMenu.currentButtonId)
			{
				color.a = 1f;
			}
			menuButton.buttonBG.renderer.material.color = color;
		}
	}

	/// <summary>
	/// Restores the saved timeScale and unpauses audio; WaitForFireOff runs on the menu player's
	/// controller first.
	/// </summary>
	public void CloseInGameMenu()
	{
		if (inGameMenuPlayer != null && inGameMenuPlayer.GetController() != null)
		{
			inGameMenuPlayer.GetController().WaitForFireOff();
		}
		inGameMenuPlayer = null;
		if (inGameMenu.menuRootObj != null)
		{
			inGameMenu.menuRootObj.SetActive(false);
		}
		Time.timeScale = timeScale;
		AudioListener.pause = false;
	}

	/// <summary>
	/// Plays the selector's particle burst in the player's colour when a controller is activated;
	/// it does nothing if any link is missing.
	/// </summary>
	public void PlayerActivatedController(Controller controller)
	{
		Player player = Managers.playerManager.FindPlayerByController(controller);
		if (player == null)
		{
			return;
		}
		if (player.selector == null)
		{
			return;
		}
		if (player.selector.playerSelectParticles == null)
		{
			return;
		}
		player.selector.playerSelectParticles.startColor= player.color;
		player.selector.playerSelectParticles.Play();
	}
}

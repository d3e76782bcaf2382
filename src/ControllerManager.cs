/*
 * Keeps one shared list of input controllers: local joysticks and, when network controllers are
 * allowed, remote clients keyed by IP address. Init rebuilds the list from Input.GetJoystickNames
 * and the open connections. Update rescans the joystick names every 60 frames, adding at most one
 * new pad per scan or dropping unplugged ones and handing their players to AI. RPCs from clients
 * create networked controllers, attach them to the first player without one and write their button
 * and stick state. Mapping files in the persistent ControllerMappings folder decide whether a pad
 * still needs mapping, and controllerToMapId passes the chosen pad to the ControllerMapper scene.
 */
using System;
using LitJson;
using UnityEngine;
using System.Collections.Generic;

//##-- ControllerManager --##
public class ControllerManager : Manager 
{
	/// <summary>
	/// controllerId of an entry added after startup is its index among the joystick names; removing
	/// a pad shifts higher ids down by one.
	/// </summary>
	public List<Controller> controllers;

	/// <summary>
	/// Holds the view id allocated for the latest reply RPC sent by CreateNetworkedPlayer.
	/// </summary>
	NetworkViewID viewID;

	/// <summary>
	/// When set, Awake2 starts a server and Init also builds a controller for every open
	/// connection.
	/// </summary>
	public bool allowNetworkControllers = false;

	[HideInInspector]
	public bool checkedPreInstall = false;
	/// <summary>
	/// Bundled mapping assets per platform; the OUYA set is the one chosen on Android.
	/// </summary>
	public TextAsset[] preInstallControllersOUYA;
	public TextAsset[] preInstallControllersPC;
	public TextAsset[] preInstallControllersMAC;
	public TextAsset[] preInstallControllersLINUX;

	/// <summary>
	/// Index of the pad that needs mapping, or -1 after CheckNonActiveControllers finds none;
	/// ControllerMapper reads it through GetControllerToMapId.
	/// </summary>
	public int controllerToMapId;

	/// <summary>
	/// Set by the first OnApplicationQuit so that the re-issued quit is let through.
	/// </summary>
	bool quitting;

	public override void Awake2() 
	{
		Init();

		if(allowNetworkControllers) 
		{
			LaunchServer();
		}
	}

	public void Init() 
	{
		// Bundled mappings are copied into the folder before any controller is built; if the
		// folder had to be created, the flag stays false and the copy is tried again on the next
		// Init.
		if(!checkedPreInstall) 
		{
			CheckPreInstalledControllers();
		}

		controllers.Clear();

		string[] joystickNames = Input.GetJoystickNames();
		for(int i = 0; i < joystickNames.Length; i++) 
		{
			Controller newController = new Controller();
			newController.name = joystickNames[i];
			// Here controllerId equals the joystick's index, e.g. the third name gets id 2; a pad
			// whose Init fails is skipped, and its index is not reused.
			newController.controllerId = i;
			if(!newController.Init()) continue;

			controllers.Add(newController);
		}

		if(allowNetworkControllers) 
		{
			foreach(NetworkPlayer player in Network.connections) 
			{
				Controller newController = new Controller();
				newController.networked = true;
				newController.ip = player.ipAddress;
				// Networked controllers take the list position they are appended at, so their ids
				// follow the local pads, e.g. two pads and then a client give ids 0, 1 and 2.
				newController.controllerId = controllers.Count;
				if(newController.Init())
					controllers.Add(newController);
			}
		}
	}

	void Update() 
	{
		int checkForNewControllersFrameTime = 60; // 1 second at 60FPS
		if((Time.frameCount % checkForNewControllersFrameTime) == 0) 
		{
			CheckForNewAndRemovedControllers();
		}

		// Null slots are stepped over so a missing entry does not stop the other controllers from
		// updating.
		for(int i = 0; i < controllers.Count; i++) 
		{
			if(controllers[i] == null) continue;

			controllers[i].Update();
		}
	}
	
	/// <summary>
	/// Polls joystick buttons 0 through 19 of one joystick and returns the ids held down this frame
	/// in ascending order; the list is empty when nothing is pressed.
	/// </summary>
	public List<int> PressedButtonIds(int joystickId)
	{
		List<int> downList = new List<int>();
		for(int i = 0; i < 20; i++)
		{
			KeyCode code = Helper.GetJoystickKeyCode(joystickId, i);
			if(Input.GetKey(code)) downList.Add(i);
		}
		
		return downList;
	}

	void LaunchServer() 
	{
		// Any earlier session is closed first; the server then accepts up to 32 connections on
		// port 25000 and uses NAT punch-through only when the machine has no public address.
		Network.Disconnect();
		Network.incomingPassword = "test";
		bool useNat = !Network.HavePublicAddress();
		Network.InitializeServer(32, 25000, useNat);
	}

	void OnApplicationQuit() 
	{
		// Quitting is held back so every client gets a disconnect notice; then the quit is issued
		// again, and that second quit goes through.
		if(quitting) return;
		quitting = true;
		Application.CancelQuit();

		foreach(NetworkPlayer player in Network.connections) 
		{
			// The true argument makes each client receive a disconnection notice before the local
			// disconnect.
			Network.CloseConnection(player, true);
		}
		Network.Disconnect();

		Application.Quit();
	}

	void OnServerInitialized() 
	{
		Debug.Log("Server initialized and ready " + Network.player.ipAddress);
	}

	void OnPlayerConnected(NetworkPlayer player) 
	{
		Debug.Log("Player connected from " + player.ipAddress + ":" + player.port);
	}

	void OnPlayerDisconnected(NetworkPlayer player) 
	{
		Debug.Log("Player left: " + player.ipAddress);

		// Deregister buffered RPCs
		Network.RemoveRPCs(player);

		// Only networked controllers can match the departing address, so a local pad is never
		// affected here.
		Controller playerInfo = FindControllerByIP(player.ipAddress);
		if(playerInfo == null) return;

		Player playerToRemove = Managers.playerManager.FindPlayerByController(playerInfo);
		if(playerToRemove != null) 
		{
			Debug.Log("Removed a networked player controller " + playerToRemove.character.controller.ip);
			// The player loses its controller and an AI takes over its character, which is shown
			// in white.
			playerToRemove.SetController(null);
			playerToRemove.character.ai = Managers.aiManager.CreateCharacterAI(false);
			if(playerToRemove.character.ai == null) return;

			playerToRemove.character.ai.character = playerToRemove.character;
			playerToRemove.character.ai.obj = playerToRemove.character.gameObject;
			playerToRemove.character.ai.state = AiState.attacking;
			playerToRemove.character.SetPlayerColor(Color.white);
		}

		// Removing the entry leaves the ids of later networked controllers unchanged.
		controllers.Remove(playerInfo);

		if(Managers.gameManager.state == GameState.mainMenu) 
		{
			Managers.menuManager.Hide( true );
		}
	}

	[RPC]
	void PlayerControlBtn(NetworkViewID viewID, string txt) 
	{
		// Clients are told apart by the IP address of the view id's owner; messages from an
		// address with no networked controller are dropped.
		Controller playerInfo = FindControllerByIP(viewID.owner.ipAddress);
		if(playerInfo == null) return;

		switch(txt) 
		{
			case "fireOn":
				playerInfo.fire = true;
				// While waitForFireOff is set, fireOn leaves fire false; a fireOff must arrive
				// first to clear the flag before the next fireOn counts. Unknown texts change
				// nothing.
				if(playerInfo.waitForFireOff) playerInfo.fire = false;
				break;
			case "fireOff":
				playerInfo.fire = false;
				if(playerInfo.waitForFireOff) playerInfo.waitForFireOff = false;
				break;
			case "jumpOn":
				playerInfo.jump = true;
				break;
			case "jumpOff":
				playerInfo.jump = false;
				break;
			case "menuOn":
				playerInfo.menu = true;
				break;
			case "menuOff":
				playerInfo.menu = false;
				break;
		}
	}

	[RPC]
	void PlayerControlDirection(NetworkViewID viewID, Vector3 direction) 
	{
		Controller playerInfo = FindControllerByIP(viewID.owner.ipAddress);
		if(playerInfo == null) return;

		// The client's X/Z direction becomes stick X/Y with Z negated: (0.5, 0, 1) gives stick
		// (0.5, -1).
		playerInfo.stick1.x = direction.x;
		playerInfo.stick1.y = -direction.z;
	}

	[RPC]
	void PlayerControlDpad(NetworkViewID viewID, Vector3 direction) 
	{
		Controller playerInfo = FindControllerByIP(viewID.owner.ipAddress);
		if(playerInfo == null) return;

		// The d-pad takes X and Y unchanged, unlike the stick RPC.
		playerInfo.dpad.x = direction.x;
		playerInfo.dpad.y = direction.y;
	}

	Controller FindControllerByIP(string ip) 
	{
		// Returns the first networked controller with the address, or null; local pads are skipped
		// even if their ip field matches.
		foreach(Controller controller in controllers) 
		{
			if(!controller.networked) continue;
			if(controller.ip == ip) return controller;
		}

		return null;
	}

	[RPC]
	void CreateNetworkedPlayer(NetworkViewID viewID, string txt) 
	{
		Debug.Log("CreateNetworkedPlayer: " + txt + " " + viewID.owner.ipAddress);

		// The first player without a controller takes the client; when none is free, a refusal is
		// sent and nothing is added.
		Player freePlayer = FindFreePlayer();
		if(freePlayer == null) 
		{
			Debug.LogWarning("No free players for networked player");
			this.viewID = Network.AllocateViewID();
			// The reply carries the requesting address in its arguments and goes to every other
			// peer.
			networkView.RPC("NoFreeNetworkPlayerSpots", RPCMode.Others, this.viewID, viewID.owner.ipAddress);
			return;
		}
		// The player's AI is handed back to the AI manager before the controller takes over.
		if(freePlayer.character.ai != null)
		{
			Managers.aiManager.RemoveCharacterAI(freePlayer.character.ai);
		}
		freePlayer.character.ai = null;
		
		Controller newController = new Controller();
		newController.networked = true;
		newController.ip = viewID.owner.ipAddress;
		// The id is the list position at append time, not a joystick number.
		newController.controllerId = controllers.Count;
		newController.Init();

		freePlayer.SetController(newController);
		freePlayer.character.controller = freePlayer.GetController();
		freePlayer.character.SetPlayerColor(freePlayer.color);
		// The controller is set on the player and its character before it joins the list.
		controllers.Add (newController);

		this.viewID = Network.AllocateViewID();
		networkView.RPC("NetworkPlayerOK", RPCMode.Others, this.viewID, viewID.owner.ipAddress);

		if(Managers.gameManager.state == GameState.mainMenu)
		{
			// At the main menu the new player goes straight to character choice.
			freePlayer.selector.state = SelectorState.chooseCharacter;
			Managers.menuManager.Hide( true );
		}

	}

	[RPC]
	void NoFreeNetworkPlayerSpots(NetworkViewID viewID, string ip) 
	{
	}

	[RPC]
	void NetworkPlayerOK(NetworkViewID viewID, string ip) 
	{
	}
	
	/// <summary>
	/// Returns the first player in playerManager order that has no controller, or null when all are
	/// taken.
	/// </summary>
	Player FindFreePlayer() 
	{
		foreach(Player player in Managers.playerManager.players) 
		{
			if(player.GetController() == null) return player;
		}

		return null;
	}

	public void CheckForNewAndRemovedControllers()
	{
		string[] joystickNames = Input.GetJoystickNames();

		// Keyboard and mouse devices reported among the joystick names are not treated as pads.
		foreach(string newJoystickName in joystickNames)
		{
			if(newJoystickName.ToLower().Contains("keyboard")) 
			{
				Debug.Log("IGNORING KEYBOARD: " + newJoystickName);
				continue;
			}
			
			if(newJoystickName.ToLower().Contains("mouse")) 
			{
				Debug.Log("IGNORING KEYBOARD: " + newJoystickName);
				continue;
			}

			// Pads are matched by name, so a second pad with the same name as a listed one is not
			// added.
			bool alreadyListed = false;
			foreach(Controller controller in controllers)
			{
				if(controller.name == newJoystickName)
				{
					alreadyListed = true;
					break;
				}
			}
			
			if(alreadyListed) continue;
				
			Controller newGameController = new Controller();
			newGameController.name = newJoystickName;
			// The joystick's own number, which networked controllers in the list do not share.
			newGameController.controllerId = System.Array.IndexOf(joystickNames, newJoystickName);
			if(newGameController.Init())
			{
				controllers.Add(newGameController);
			}
			else
			{
				// On a failed Init the scan ends for this poll, and the pad is tried again on the
				// next one.
				Debug.LogWarning("Something went wrong with newController.Init()!?");
				return;
			}
			
			if(Managers.gameManager.state == GameState.mainMenu)
			{
				Managers.menuManager.Hide( true );
			}
			
			if(Managers.gameManager.state == GameState.inGameMenu)
			{
				Managers.menuManager.CloseInGameMenu();
				Managers.gameManager.state = GameState.game;
			}
			// At most one pad is added per call, and a call that adds one skips the removal pass;
			// e.g. two pads plugged in together join on two successive scans.
			return;
		}

		for(int i = 0; i < controllers.Count; i++)
		{
			Controller controller = controllers[i];

			// Networked controllers never appear among the joystick names, so they are left out of
			// the unplug check.
			if(controller.networked) continue;
			
			bool removeController = true;
			foreach(string newJoystickName in joystickNames)
			{
				if(controller.name == newJoystickName)
				{
					removeController = false;
					break;
				}
			}

			if(!removeController) continue;
			
			Player playerWithRemovedController = Managers.playerManager.FindPlayerByController(controller);
			if(playerWithRemovedController == null) 
			{
				// A vanished pad that no player holds stays in the list and is checked again on
				// the next scan.
				Debug.LogWarning("Could NOT find the player using removed controller: " + controller.name);
				continue;
			}

			foreach(Player player in Managers.playerManager.players) 
			{
				if(player == playerWithRemovedController) continue;
		
				Controller otherController = player.GetController();
				if(otherController == null) continue;

				// Only controllers held by players are renumbered; unassigned entries in the list
				// keep their ids.
				if(otherController.controllerId > controller.controllerId) 
				{
					otherController.controllerId--;
				}
			}

			playerWithRemovedController.SetController(null);
			if(playerWithRemovedController.character != null)
			{
				// CreateCharacterAI receives true here, unlike the false used for a departing
				// network client.
				playerWithRemovedController.character.ai = Managers.aiManager.CreateCharacterAI(true);
				
				if(playerWithRemovedController.character.ai == null) continue;
				
				playerWithRemovedController.character.ai.character = playerWithRemovedController.character;
				playerWithRemovedController.character.ai.obj = playerWithRemovedController.character.gameObject;
				playerWithRemovedController.character.ai.state = AiState.attacking;
				playerWithRemovedController.character.SetPlayerColor(Color.white);
				playerWithRemovedController.character.controller = playerWithRemovedController.GetController();
			}
			
			Managers.menuManager.SetPlayerControllers();

			if(Managers.gameManager.state == GameState.mainMenu) 
			{
				Managers.menuManager.Hide( true );
			}
			
			if(Managers.gameManager.state == GameState.inGameMenu)
			{
				// The in-game menu is closed only if it belongs to the player who lost the pad.
				if(Managers.menuManager.inGameMenuPlayer == playerWithRemovedController)
				{
					Managers.menuManager.CloseInGameMenu();
					Managers.gameManager.state = GameState.game;
				}
			}
			
			controllers.Remove(controller);
			// The next controller has moved into this index.
			i--;
		}
	}

	/// <summary>
	/// Reads every file in the mapping folder; files that are not JSON are skipped, and each JSON
	/// file must have controllerName and uid keys. When both arguments are "ALL CONTROLLERS", every
	/// map is returned. Otherwise a map matches on name or uid.
	/// </summary>
	public List<ControllerMapper.JsonExportMap> CheckForControllerMappings(string controllerName, string uid)
	{
		// The folder is created when missing, so a first run yields an empty list instead of
		// failing in GetFiles.
		string folder = Application.persistentDataPath + "/ControllerMappings/";
		if(!System.IO.Directory.Exists(folder))
		{
			Debug.LogWarning("No ControllerMappings folder found! (Creating) " + folder);
			System.IO.Directory.CreateDirectory(folder);
			if(!System.IO.Directory.Exists(folder))
			{
				Debug.Log("ERROR! Directory NOT created " + folder);
			}
		}
		
		List<ControllerMapper.JsonExportMap> matchedIds = new List<ControllerMapper.JsonExportMap>();
		
		string[] filePaths = System.IO.Directory.GetFiles(folder);
		foreach(string file in filePaths)
		{
			string inputText = System.IO.File.ReadAllText(file);
			JsonData dataVal;
			try
			{
				dataVal = JsonMapper.ToObject(inputText);
			}
			catch(JsonException)
			{
				// A file that is not JSON is no mapping.
				continue;
			}
			
			// A real name paired with uid "ALL CONTROLLERS" does not take this branch; e.g.
			// CheckAllControllerMappings passes ("Pad A", "ALL CONTROLLERS") and gets only maps
			// named "Pad A", unless a file's uid is that same text.
			if(controllerName == "ALL CONTROLLERS" && uid == "ALL CONTROLLERS")
			{
				ControllerMapper.JsonExportMap exportMap = JsonMapper.ToObject<ControllerMapper.JsonExportMap>(inputText);
				matchedIds.Add(exportMap);
			}
			else if(dataVal["controllerName"].ToString() == controllerName || dataVal["uid"].ToString() == uid)
			{
				ControllerMapper.JsonExportMap exportMap = JsonMapper.ToObject<ControllerMapper.JsonExportMap>(inputText);
				matchedIds.Add(exportMap);
			}
		}
		
		return matchedIds;
	}
	
	public bool CheckAllControllerMappings()
	{
		// Joystick names are checked in order, and the first one without a mapping file is chosen.
		string[] joystickNames = Input.GetJoystickNames();
		for(int i = 0; i < joystickNames.Length; i++) 
		{
			string joystickName = joystickNames[i];
			
			List<ControllerMapper.JsonExportMap> maps = CheckForControllerMappings(joystickName, "ALL CONTROLLERS");
			if(maps.Count > 0) continue;
			
			// Here the id is the joystick index, and the current game state is stored on the
			// ControllerAlert before switching to the alert state.
			controllerToMapId = i;
			Managers.gameManager.controllerAlertObj.GetComponent<ControllerAlert>().lastGameState = Managers.gameManager.state;
			Managers.gameManager.state = GameState.controllerMappingAlert;
			return true;
		}
		
		return false;
	}
	
	public bool CheckNonActiveControllers()
	{
		// -1 means no pad is chosen; it stays so when the method returns false or finds the mapper
		// scene already open.
		controllerToMapId = -1;
		
		ControllerMapper controllerMapper = FindObjectOfType(typeof(ControllerMapper)) as ControllerMapper;
		if(controllerMapper != null) 
		{
			Debug.Log("Already in controller mapper");
			return true;
		}
		
		for(int i = 0; i < controllers.Count; i++)
		{
			if(controllers[i].active) continue;

			// Once the game is already in controllerMapping, the first inactive controller ends
			// the search with true.
			if(Managers.gameManager.state == GameState.controllerMapping) return true;
		
			// Mapping files are matched by this controller's name or its uid.
			List<ControllerMapper.JsonExportMap> maps = CheckForControllerMappings(controllers[i].name, controllers[i].uid);
			if(maps.Count > 0) 
			{
				Debug.Log("Already mapped " + controllers[i].name);
				continue;
			}
			
			Managers.menuManager.Hide(false);
			Managers.gameManager.state = GameState.controllerMapping;
			
			// The index is set before the level load so that the mapper scene's Start can read it.
			controllerToMapId = i;
		
			Application.LoadLevel("ControllerMapper 01");
			return true;
		}
		
		return false;
	}
	
	public int GetControllerToMapId()
	{
		return controllerToMapId;
	}

	public void ActivateController(Controller newController) 
	{
		// A controller already held by a player is switched on for that player; otherwise the
		// first player without a controller receives it.
		Player player = Managers.playerManager.FindPlayerByController(newController);
		if(player != null) 
		{
			newController.active = true;
			if(player.character != null)
			{
				Managers.aiManager.RemoveCharacterAI(player.character.ai);
				player.character.ai = null;
				player.character.controller = player.GetController();
				player.character.color = player.color;
				player.character.SetPlayerColor(player.character.color);
				// The selector label shows the player id in the player's colour as a rich-text
				// color tag.
				if(player.selector.controllerText != null)
					player.selector.controllerText.text = "<color=" + Helper.RgbToHtml(player.color) + ">" + (player.playerId) + "</color>";
			}
		}
		else
		{
			foreach(Player tempPlayer in Managers.playerManager.players) 
			{
				// If every player already has a controller, the loop ends without setting active.
				if(tempPlayer.GetController() != null) continue;

				newController.active = true;
				tempPlayer.SetController(newController);
				if(tempPlayer.character != null)
				{
					Managers.aiManager.RemoveCharacterAI(tempPlayer.character.ai);
					tempPlayer.character.ai = null;
					tempPlayer.character.controller = tempPlayer.GetController();
					tempPlayer.character.color = tempPlayer.color;
					tempPlayer.character.SetPlayerColor(tempPlayer.character.color);
					if(tempPlayer.selector.controllerText != null)
						tempPlayer.selector.controllerText.text = "<color=" + Helper.RgbToHtml(tempPlayer.color) + ">" + (tempPlayer.playerId) + "</color>";
				}
				break;
			}
		}

		if(Managers.gameManager.state == GameState.mainMenu)
		{
			// The level chooser is read before Hide and set again afterwards, so the same player
			// keeps that role.
			Player prePlayer = Managers.menuManager.levelChooser;
			Managers.menuManager.Hide( true );
			if(prePlayer != null) Managers.menuManager.SetLevelChooser( prePlayer );
		}
	}
	
	public void DeactivateController(Controller controller) 
	{
		// The player's character goes back to AI control and is shown in white.
		Player player = Managers.playerManager.FindPlayerByController(controller);
		if(player != null) 
		{
			if(player.character != null)
			{
				player.character.ai = Managers.aiManager.CreateCharacterAI(true);
				
				if(player.character.ai == null) return;
				
				player.character.ai.character = player.character;
				player.character.ai.obj = player.character.gameObject;
				player.character.ai.state = AiState.attacking;
				player.character.SetPlayerColor(Color.white);
				player.character.controller = player.GetController();
			}
		} 
		else 
		{
			Debug.LogWarning("Deactivating a controller that is NOT assigned to a player??");
		}
		
		// active is cleared even when no player holds the controller.
		controller.active = false;
	}
	
	public void DeactivateAllControllers()
	{
		// Only the active flag changes; players keep their controllers.
		foreach(Controller controller in controllers) controller.active = false;
	}

	public void CheckPreInstalledControllers()
	{
		string folder = Application.persistentDataPath + "/ControllerMappings/";
		// When the folder is missing, it is created and the method returns before installing
		// anything, leaving checkedPreInstall false.
		if(!System.IO.Directory.Exists(folder))
		{
			Debug.LogWarning("No ControllerMappings folder found! (Creating) " + folder);
			System.IO.Directory.CreateDirectory(folder);
			return;
		}
		
		ControllerMapper.JsonExportMap exportMap;
		
		string[] hddFilePaths = System.IO.Directory.GetFiles(folder);
		
		// PC is the default set; the later checks replace it for macOS, Linux and Android players.
		TextAsset[] preController = preInstallControllersPC;
		if(Application.platform == RuntimePlatform.OSXPlayer) preController = preInstallControllersMAC;
		if(Application.platform == RuntimePlatform.LinuxPlayer) preController = preInstallControllersLINUX;
		if(Application.platform == RuntimePlatform.Android) preController = preInstallControllersOUYA;
		foreach(TextAsset textAsset in preController)
		{
			if(textAsset == null) continue;
			
			exportMap = JsonMapper.ToObject<ControllerMapper.JsonExportMap>(textAsset.text);
			
			bool alreadyExists = false;
			
			// A bundled map counts as installed when any readable JSON file in the folder has the
			// same controllerName; files that are not JSON are passed over.
			foreach(string file in hddFilePaths)
			{
				string inputText = System.IO.File.ReadAllText(file);
				ControllerMapper.JsonExportMap hddMap;
				try
				{
					hddMap = JsonMapper.ToObject<ControllerMapper.JsonExportMap>(inputText);
				}
				catch(JsonException)
				{
					continue;
				}
				if(hddMap.controllerName == exportMap.controllerName)
				{
					alreadyExists = true;
					break;
				}
			}
			
			if(!alreadyExists)
			{
				Debug.Log("Install controller: " + exportMap.filename);
				// The asset text is copied unchanged into a file named by the map's own filename
				// field.
				System.IO.File.WriteAllText(folder + exportMap.filename, textAsset.text);
			}
		}
		
		hddFilePaths = System.IO.Directory.GetFiles(folder);
		checkedPreInstall = true;
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Description of the GameManager.
/// </summary>
public class GameManager : Manager {

	public string version = "unknown";
	
	public bool aiPlayers = true;
	public float overscan = 100;
	public float musicVolume = 100;
	/// <summary>Instead of checking rigidbodies frame per frame,
	/// only check every X frame</summary>
	public int nthFrameRaycast;

	/// <summary>What mode is the game in?</summary>
	public GameState state;

	/// <summary>GUI Camera</summary>
	public Camera interfaceCam;
	/// <summary>The current level objects</summary>
	public List<GameObject> sceneObjs;
	/// <summary>The current level sceneControl</summary>
	public SceneControl sceneControl;
	
	public bool force720p = false;

	/// <summary>
	/// Overscan is read early so GUI offsets computed in OnGUI use the stored value.
	/// </summary>
	public override void Awake2(){
		overscan = PlayerPrefs.GetFloat("Overscan", 100);
	}

	// Use this for initialization
	private void Start () {
		// This object survives scene loads; DestroyRootGameObjects skips it for the same reason.
		DontDestroyOnLoad(gameObject);

		if (interfaceCam == null){
			Debug.LogWarning("No interfaceCam set!");
		}

		// Any nonzero stored value forces 1280x720 fullscreen; 0 or an absent key leaves the
		// resolution alone.
		if (PlayerPrefs.GetInt("Force 720p", 0) != 0){
			Screen.SetResolution(1280, 720, true);
			force720p = true;
		}else{
			force720p = false;
		}

		// Check volume
		float vol = PlayerPrefs.GetFloat("Sound volume", -1);
		if (vol == -1){
			vol = 100;
			PlayerPrefs.SetFloat("Sound volume", 100);
		}
		// The stored volume is on a 0 to 100 scale; the listener takes 0 to 1.
		AudioListener.volume = vol / 100f;

		musicVolume = PlayerPrefs.GetFloat("Music volume", -1);
		if (musicVolume == -1){
			musicVolume = 100;
			PlayerPrefs.SetFloat("Music volume", 100);
		}

		// Seeds the key with 1 on first run, so AI players default to on; only a stored 0 turns
		// them off.
		if (PlayerPrefs.GetInt("Ai players", -1) == -1){
			PlayerPrefs.SetInt("Ai players", 1);
		}
		if (PlayerPrefs.GetInt("Ai players", 1) == 0){
			aiPlayers = false;
		}else{
			aiPlayers = true;
		}

		// Every launch starts in the mapping check, which moves to the menu once controller checks
		// pass.
		state = GameState.controllerMappingCheck;
	}
	
	/// <summary>
	/// Key binds, and debugs
	/// </summary>
	private void OnGUI () {
		switch (state){
		case GameState.menu:
			if (!Managers.menuManager.gameObject.activeSelf){
				Managers.menuManager.Hide(true);
			}
			foreach(Controller controller in Managers.controllerManager.controllers){
				if (controller == null) continue;
				// Any controller pressing menu on the main menu quits the application.
				if (controller.menu){
					Application.Quit();
				}
			}
			break;
		case GameState.inGameMenu:
			Managers.menuManager.UpdateInGameMenu();
			break;
		case GameState.game:
			foreach(Player player in Managers.playerManager.players){
				if (player == null) continue;
				if (player.GetController() == null) continue;
				if (player.GetController().menu){
					Managers.menuManager.LaunchInGameMenu(player);
					// This break leaves only the foreach, so the first player pressing menu opens
					// the in-game menu.
					break;
				}
			}
			break;
		case GameState.controllerMapping:
			if (Managers.menuManager.gameObject.activeSelf){
				Managers.menuManager.Hide(false);
			}
			break;
		case GameState.controllerMappingCheck:
			// Waits until the controller manager has finished its pre-install check before
			// deciding.
			if (!Managers.controllerManager.checkedPreInstall) break;
			if (!Managers.controllerManager.CheckAllControllerMappings()){
				// Controller mapping skip
				state = GameState.menu;
				Managers.menuManager.Init();
			}
			break;
		case GameState.controllerMapperEditor:
			break;
		case GameState.controllerMappingAlert:
			if (controllerAlertObj != null){
				if (!controllerAlertObj.activeSelf){
					controllerAlertObj.SetActive(true);
				}
			}
			break;
		}

		if (state == GameState.optionScreen){
			// Insets by half the trimmed margin, e.g. overscan 90 gives an offset of 0.05 of the
			// screen.
			float off = (1f-overscan/100f) * 0.5f;
			GUI.Label(new Rect(off*Screen.width, off * Screen.height, 100f, 20f), "Version: " + version);
		}
	}

	public GameObject controllerAlertObj;
	
	/// <summary>
	/// Registers a scene.
	/// </summary>
	/// <param name="sceneObj">The scene</param>
	public void RegisterSceneObj(GameObject sceneObj){
		
		// Find missing sceneObjs
		sceneObjs.RemoveAll(item => item == null);

		if (sceneObj == null) return;

		SceneControl sControl = sceneObj.GetComponent<SceneControl>();
		if (sControl == null){
			Debug.LogWarning("Registering sceneObj has no SceneControl!");
			return;
		}

		// Stops the interface camera audio even when the scene turns out to be registered already.
		AudioSource audioSource = interfaceCam.gameObject.GetComponent<AudioSource>();
		if (audioSource != null){
			audioSource.Stop();
		}

		foreach(GameObject sObj in sceneObjs){
			if (sObj == sceneObj){
				Debug.LogWarning("Scene already loaded?");
				return;
			}
		}

		// The newest registered scene becomes the active sceneControl and starts the game type.
		sceneObjs.Add(sceneObj);
		sceneControl = sControl;
		sceneControl.Init();
		Managers.gameTypeController.Init();

	}
	
	/// <summary>
	/// Destroys root game objects
	/// </summary>
	public void DestroyRootGameObjects(){
		Managers.playerManager.DeleteAllBossPlayers();
		// Returns only active objects; children go with their destroyed roots.
		GameObject[] objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach(GameObject obj in objs){
			if (obj.transform.parent != null) continue;// only destroy the root object
			if (obj == gameObject) continue;// do not destroy this object
			GameObject.Destroy(obj);
		}

		// Runs after the destroy calls, which Unity carries out at the end of the frame.
		Managers.aiManager.Init();
		
	}
}

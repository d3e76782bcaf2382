using UnityEngine;

/// <summary>
/// Tells that a pad has no mapping; a click hides it and opens the mapper for that pad.
/// </summary>
public class ControllerAlert : MonoBehaviour {
	public GameState lastGameState;

	void Update(){
		if(!Input.GetMouseButtonDown(0)) return;
		gameObject.SetActive(false);
		if(Managers.controllerManager.CheckNonActiveControllers()) return;

		// Nothing to map: back to where the alert came from.
		if(lastGameState == GameState.controllerMappingCheck){
			Managers.gameManager.state = GameState.menu;
			Managers.menuManager.Init();
		}else{
			Managers.gameManager.state = lastGameState;
		}
	}
}

using UnityEngine;
using OuyaSDK;

/// <summary>
/// One seat in the game: its id and colour, the character it plays, its menu selector and the
/// controller that drives it (none for an AI player).
/// </summary>
[System.Serializable]
public class Player {
	public OuyaPlayer playerId;
	public Color color = Color.white;
	public Character character;
	public PlayerSelector selector;
	// Not serialized, so a player owns no controller until one is set.
	Controller controller;

	public Controller GetController(){
		return controller;
	}

	public void SetController(Controller newController){
		controller = newController;
	}

	public bool IsConnected(){
		return controller != null && controller.active;
	}
}

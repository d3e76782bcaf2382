using UnityEngine;
using System.Collections.Generic;
using OuyaSDK;

/// <summary>
/// Holds the players: the human seats the menu creates and the players of a level's bosses.
/// </summary>
public class PlayerManager : Manager {
	public List<Player> players;
	public Color[] playerColors = { Color.red, Color.blue, Color.green, Color.yellow };
	List<Player> bossPlayers = new List<Player>();

	/// <summary>
	/// Replaces the players with count new ones, player1 upwards, none with a controller.
	/// </summary>
	public void CreatePlayers(int count){
		players.Clear();
		bossPlayers.Clear();
		for(int i = 0; i < count; i++){
			Player player = new Player();
			player.playerId = (OuyaPlayer)(i + 1);
			player.color = playerColors[i % playerColors.Length];
			players.Add(player);
		}
	}

	public Player AddBossPlayer(){
		Player player = new Player();
		players.Add(player);
		bossPlayers.Add(player);
		return player;
	}

	public void DeleteAllBossPlayers(){
		foreach(Player player in bossPlayers){
			players.Remove(player);
		}
		bossPlayers.Clear();
	}

	public List<Player> GetHumanPlayers(){
		List<Player> humans = new List<Player>();
		foreach(Player player in players){
			if(!bossPlayers.Contains(player)) humans.Add(player);
		}
		return humans;
	}

	public Player FindPlayerByController(Controller controller){
		if(controller == null) return null;
		foreach(Player player in players){
			if(player.GetController() == controller) return player;
		}
		return null;
	}
}

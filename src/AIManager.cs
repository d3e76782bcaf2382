using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Creates and keeps the AIs that play characters without a human, and finds them targets.
/// </summary>
public class AIManager : Manager {
	List<CharacterAI> characterAIs = new List<CharacterAI>();

	/// <summary>
	/// Forgets the AIs of the last level.
	/// </summary>
	public void Init(){
		characterAIs.Clear();
	}

	/// <summary>
	/// startAttacking sets the new AI straight into the attacking state.
	/// </summary>
	public CharacterAI CreateCharacterAI(bool startAttacking){
		CharacterAI ai = new CharacterAI();
		if(startAttacking) ai.SetState(AiState.attacking);
		characterAIs.Add(ai);
		return ai;
	}

	public void RemoveCharacterAI(CharacterAI ai){
		if(ai == null) return;
		characterAIs.Remove(ai);
	}

	public void ClearAttackTarget(Character character){
		foreach(CharacterAI ai in characterAIs){
			if(ai.attackTarget == character) ai.attackTarget = null;
		}
	}

	/// <summary>
	/// The level's other living characters, nearest first.
	/// </summary>
	public List<Character> FindClosestCharacter(Character character){
		List<Character> found = new List<Character>();
		SceneControl sceneControl = Managers.gameManager.sceneControl;
		if(sceneControl == null || character == null) return found;

		List<Character> all = new List<Character>(sceneControl.characters);
		all.AddRange(sceneControl.bossCharacters);
		foreach(Character other in all){
			if(other == null || other == character || found.Contains(other)) continue;
			if(!other.gameObject.activeInHierarchy || other.health <= 0) continue;
			if(other.GetCharacterState(PlayerState.ragDoll) || other.GetCharacterState(PlayerState.respawning)) continue;
			found.Add(other);
		}
		Vector3 position = character.transform.position;
		found.Sort(delegate (Character a, Character b){
			return Vector3.Distance(a.transform.position, position).CompareTo(Vector3.Distance(b.transform.position, position));
		});
		return found;
	}
}

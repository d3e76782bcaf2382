using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays a character without a human: unarmed it runs to the nearest weapon spawner, armed it
/// runs at the closest living character until in range of its weapon, then turns to it and fires.
/// </summary>
public class CharacterAI {
	public AiState state;
	public Character attackTarget;
	public Character character;
	public GameObject obj;

	public void SetState(AiState newState){
		state = newState;
	}

	/// <summary>
	/// After a respawn the AI starts over: no target, looking for a weapon or a fight.
	/// </summary>
	public void Reset(){
		attackTarget = null;
		SetState(AiState.idle);
		Stop();
	}

	public void DoAI(){
		if(character == null) return;

		Weapon weapon = character.GetCurrentWeapon();
		if(weapon == null){
			SetState(AiState.seekingWeapon);
			WeaponSpawner spawner = FindClosestWeaponSpawner();
			if(spawner == null){
				Stop();
				return;
			}
			RunTo(spawner.transform.position);
			return;
		}

		if(attackTarget != null && (attackTarget.health <= 0 || !attackTarget.gameObject.activeInHierarchy)) attackTarget = null;
		if(attackTarget == null){
			List<Character> closest = Managers.aiManager.FindClosestCharacter(character);
			if(closest.Count > 0) attackTarget = closest[0];
		}
		if(attackTarget == null){
			SetState(AiState.idle);
			Stop();
			return;
		}
		SetState(AiState.attacking);

		Vector3 toTarget = attackTarget.transform.position - character.transform.position;
		toTarget.y = 0;
		if(toTarget.magnitude > weapon.GetMaxRange()){
			character.ClearCharacterState(PlayerState.firing);
			RunTo(attackTarget.transform.position);
			return;
		}

		// In range: turn to the target and fire, closing in as well where it can run and fire.
		character.SetCharacterDirection(toTarget.normalized);
		if(character.runAndFire) character.SetCharacterState(PlayerState.running, false);
		else character.ClearCharacterState(PlayerState.running);
		character.SetCharacterState(PlayerState.turning, false);
		if(!character.GetCharacterState(PlayerState.firing)) character.lastStartFiringTime = Time.time;
		character.SetCharacterState(PlayerState.firing, false);
	}

	void RunTo(Vector3 position){
		Vector3 direction = position - character.transform.position;
		direction.y = 0;
		if(direction == Vector3.zero){
			Stop();
			return;
		}
		character.SetCharacterDirection(direction.normalized);
		character.SetCharacterState(PlayerState.running, false);
	}

	void Stop(){
		if(character == null) return;
		character.SetCharacterDirection(Vector3.zero);
		character.ClearCharacterState(PlayerState.running);
		character.ClearCharacterState(PlayerState.turning);
		character.ClearCharacterState(PlayerState.firing);
	}

	WeaponSpawner FindClosestWeaponSpawner(){
		WeaponSpawner closest = null;
		float closestDistance = float.MaxValue;
		WeaponSpawner[] spawners = Object.FindObjectsOfType(typeof(WeaponSpawner)) as WeaponSpawner[];
		foreach(WeaponSpawner spawner in spawners){
			if(spawner.onlyUsePickups) continue;
			float distance = Vector3.Distance(spawner.transform.position, character.transform.position);
			if(distance < closestDistance){
				closest = spawner;
				closestDistance = distance;
			}
		}
		return closest;
	}
}

/*
 * Each frame while the game and its game type are running, this removes any fire effect from its
 * own character, then gives a fresh copy of onFireEffect to each nearby character that is not
 * already burning. After that it zeroes the velocity of a non-kinematic rigidbody.
 * TriggerAreaEffectDamage adds area damage times Time.deltaTime to its own health.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Ignites nearby characters
/// </summary>
public class FireElemental : MonoBehaviour {

	private Character character;
	public PlayerEffect onFireEffect;
	public float setOnFireRange = 1f;

	private void Start(){
		character = gameObject.GetComponent<Character>();
	}

	private void Update() {
		if (character == null) return;
		if (Managers.gameManager == null) return;
		if (Managers.gameManager.state != GameState.game) return;
		if (Managers.gameTypeController.state != GameTypeState.running) return;

		if (character.HasPlayerEffect(PlayerEffectType.onFire)){
			character.RemovePlayerEffect(PlayerEffectType.onFire);
		}

		// The loop stops at the first character farther than setOnFireRange, so it reaches every
		// character in range only if this list comes nearest first.
		List<Character> closest = Managers.aiManager.FindClosestCharacter(character);
		foreach(Character curCharacter in closest){
			if (Vector3.Distance(curCharacter.transform.position, transform.position) > setOnFireRange){
				break;
			}
			if (onFireEffect != null){
				if (curCharacter.HasPlayerEffect(PlayerEffectType.onFire)) continue;
				GameObject go = Instantiate(onFireEffect.gameObject, curCharacter.transform.position, curCharacter.transform.rotation) as GameObject;
				go.transform.localScale = curCharacter.transform.localScale;
				go.transform.parent = curCharacter.transform;
				// Lifts the effect by half the target's y scale, so a scale y of 2 gives a local y
				// of 1.
				go.transform.localPosition = new Vector3(0, 0.5f * curCharacter.transform.localScale.y, 0);
				PlayerEffect pEffect = go.GetComponent<PlayerEffect>();
				// The burning character is passed first and this character second.
				pEffect.Init(curCharacter, character);
				curCharacter.AddPlayerEffect(pEffect);
			}
		}

		if (rigidbody != null){
			if (!rigidbody.isKinematic){
				rigidbody.velocity = Vector3.zero;
			}
		}
	}

	public void TriggerAreaEffectDamage(WeaponAreaEffect areaEffect){
		character.health += areaEffect.damage * Time.deltaTime;
	}
}

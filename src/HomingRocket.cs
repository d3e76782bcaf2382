using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This rocket homes against the target
/// </summary>
public class HomingRocket : Projectile {

	/// <summary>How fast the rocket chases the target</summary>
	public float homingSpeed = 2f;
	/// <summary>The target the rocket homes against</summary>
	public Character targetCharacter;
	/// <summary>If rocket reaches and gets under this height, destroy it</summary>
	public float minHeight = 0f;

	/// <summary>Weapon.Fire sends Start each time the pooled rocket is fired: it homes against the
	/// character closest to its creator</summary>
	private void Start () {
		targetCharacter = null;
		if (creatorCharacter == null) return;
		List<Character> closest = Managers.aiManager.FindClosestCharacter(creatorCharacter);
		if (closest.Count > 0) targetCharacter = closest[0];
	}

	/// <summary>Called once per frame, after Update()</summary>
	private void LateUpdate () {
		if (!gameObject.activeInHierarchy) return;
		
		// Disable collider until rocket gets away from bomb location
		if (Time.time - spawnTime < 1f){
			transform.forward = Vector3.up;
			if (collider != null){
				collider.enabled = false;
			}
		}else{
			if (collider != null){
				collider.enabled = true;
			}
		
			if (targetCharacter != null){
				// Once below the target's height the rocket is released instead of homing further.
				if (transform.position.y < targetCharacter.transform.position.y){// Explode of reach character y-level
					Managers.weaponManager.ReleaseProjectile(this);
				}else if (targetCharacter.health > 0){
					
					// Look at target
					Quaternion lookAt = Quaternion.LookRotation(targetCharacter.transform.position - transform.position);
					// Lerp by deltaTime times homingSpeed, so a higher value turns faster toward
					// the target.
					transform.rotation = Quaternion.Lerp(transform.rotation, lookAt, Time.deltaTime * homingSpeed);
					Debug.DrawLine(transform.position, targetCharacter.transform.position, Color.red);
				}
			}else{// else Explode if no target
				Managers.weaponManager.ReleaseProjectile(this);
			}
		}
		
		// Applies in every phase, including the first second.
		if (transform.position.y < minHeight)
			Managers.weaponManager.ReleaseProjectile(this);
		
	}
}

/*
 * Turns a character's head toward its AI attack target each frame and fires the current weapon
 * once the head points within angleToFire degrees; the component disables itself if the Character
 * or head is missing.
 */
using UnityEngine;

public class Zapper : MonoBehaviour {
	Character character;

	public Transform head;

	Quaternion lastRot;
	public float aimSpeed = 1f;
	public float angleToFire = 5f;

	void Start () {
		character = gameObject.GetComponent<Character>();
		if (character == null) {
			Debug.LogWarning("Zapper could NOT get character!");
			enabled = false;
			return;
		}

		if (head == null) {
			Debug.LogWarning ("Zapper could NOT get head!");
			enabled = false;
			return;
		}

		lastRot = head.rotation;
	}

	void LateUpdate () {
		if (character != null && character.ai != null && character.ai.attackTarget != null) {

			Quaternion targetRot = Quaternion.LookRotation( character.ai.attackTarget.transform.position - head.position );
			// Lerping from lastRot by deltaTime×aimSpeed eases the aim, and lastRot carries the
			// eased rotation into the next frame.
			head.rotation = Quaternion.Lerp( lastRot, targetRot, Time.deltaTime * aimSpeed );

			if( Vector3.Angle( head.forward, (character.ai.attackTarget.transform.position - head.position).normalized ) < angleToFire ) {
				head.rotation = targetRot;
				character.GetCurrentWeapon().Fire();
			}

			lastRot = head.rotation;
		}

	}
}

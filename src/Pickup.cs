using UnityEngine;

/// <summary>
/// A pickup a spawner offers; the first living, non-boss character that touches it takes it for
/// activeTime seconds. The scale pickup grows its character, and its shots, by scaleAmount.
/// </summary>
public class Pickup : MonoBehaviour {
	public PickupType type;
	public Color spawnIndicatorColor = Color.white;
	public float activeTime = 10;
	public float scaleAmount = 1.5f;

	Character targetCharacter;
	bool triggered;
	float expireTime;

	public bool TriggerPickup(Collider other){
		if(triggered) return false;
		Character character = other.gameObject.GetComponent<Character>();
		if(character == null || character.levelBoss || character.health <= 0) return false;
		if(character.HasPickup(type) != null) return false;

		triggered = true;
		targetCharacter = character;
		expireTime = Time.time + activeTime;
		character.AddPickup(this);
		if(type == PickupType.scale) character.transform.localScale = character.originalLocalScale * scaleAmount;
		// Taken: it no longer shows at the spawner.
		if(renderer != null) renderer.enabled = false;
		return true;
	}

	public bool IsTriggered(){
		return triggered;
	}

	public Character GetTargetCharacter(){
		return targetCharacter;
	}

	public float GetScaledAmount(){
		return scaleAmount;
	}

	void Update(){
		if(triggered && Time.time > expireTime) Destroying();
	}

	/// <summary>
	/// Undoes the pickup's effect on its character and removes it.
	/// </summary>
	public void Destroying(){
		if(targetCharacter != null && type == PickupType.scale) targetCharacter.transform.localScale = targetCharacter.originalLocalScale;
		targetCharacter = null;
		Destroy(gameObject);
	}
}

using UnityEngine;

/// <summary>
/// An effect on a character, such as burning: it damages its target by damage per second,
/// credited to its creator, until expireTime.
/// </summary>
public class PlayerEffect : MonoBehaviour {
	public PlayerEffectType type;
	public float activeTime = 3;
	public float damage = 10;
	[HideInInspector] public float expireTime;
	[HideInInspector] public Character creator;

	Character target;

	public void Init(Character newTarget, Character newCreator){
		target = newTarget;
		creator = newCreator;
		expireTime = Time.time + activeTime;
	}

	public void SetExpireTime(float time){
		expireTime = time;
	}

	void Update(){
		if(target == null || Time.time > expireTime){
			Destroying();
			return;
		}
		target.DoDamage(damage, creator);
	}

	public void Destroying(){
		Destroy(gameObject);
	}
}

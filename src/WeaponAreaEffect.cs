/*
 * Applies damage, impulses and pushes to objects that stay inside its trigger. Once maxTime
 * seconds have passed it switches off both itself and its collider, and a maxTime of zero or less
 * never expires.
 */
using UnityEngine;

public class WeaponAreaEffect : MonoBehaviour 
{
	public float damage = 1f;
	public Character owner;
	public bool dontDamageOwner;
	public bool doPhysics = true;
	public Vector3 extraForceDirection;
	public float maxTime = -1;
	public bool instaKill;
	
	private float expireTime;
	
	void  Start (){
		expireTime = Time.time + maxTime;
	}
	
	void OnTriggerStay (Collider other){	

		if(!enabled){ return; }		
		if(maxTime > 0 && Time.time > expireTime){
			enabled = false;
			collider.enabled = false;
			return;
		}		
		
		Character character = other.gameObject.GetComponent<Character>();
		
		// With owner unset, this also skips objects that have no Character.
		if(dontDamageOwner && character == owner){ return; }
		
		if(character != null && extraForceDirection != Vector3.zero){
			if(other.gameObject.rigidbody){
				other.gameObject.rigidbody.AddForce(extraForceDirection, ForceMode.Impulse);
			}
		}
		
		if(instaKill && character != null){
			character.health = 0;
			character.lastDamageCreator = null;
			return;
		}		
		
		if(character != null){
			character.AreaEffectDamage(this);
		}
		
		if(other.gameObject.tag == "Player"){				
			if(doPhysics){	
				if(other.gameObject.rigidbody){
					// The push points away from the effect's position with a strength of damage
					// times frame time; damage 10 at 0.02 s gives 0.2.
					other.gameObject.rigidbody.AddForce((other.gameObject.transform.position - transform.position).normalized * (damage * Time.deltaTime));
				}				
			}		
		}
	}
}

using UnityEngine;

/// <summary>
/// Moves obj along its forward each frame and finds hits by a linecast from lastPosition to
/// transform.position, or by trigger contact.
/// </summary>
public class Projectile : MonoBehaviour {
	public int nthFrameUpdate = 1; //Update every nthFrame
	public GameObject obj; //Keypoint display object
	public float lifeTime; //Time until self destruct (if in air)
	[HideInInspector] public float spawnTime; //Set on creation
	public float speed; //Movement speed
	public float damage; //Damage done
	[HideInInspector] public float extraDamage;
	public bool doPhysics=true; //Add forces on hit?
	public ProjectileExplosion[] projectileExplosions; //End-of-life explosions
	[HideInInspector] public GameObject creator; //Who fired this?
	[HideInInspector] public Character creatorCharacter; //Who fired this?
	[HideInInspector] public WeaponType fromWeaponType;
	public PlayerEffect[] playerEffects; //Add effects on hit (if player)
	[HideInInspector] public Vector3 lastPosition; //Keep track of position to shoot a ray
	[HideInInspector] public int nthFrameCast; //temp var used for staggered linecast
	public LayerMask layerMask; // Which layers should the ray detect?
	[HideInInspector] public Sfx[] sfxs; //Sfx
	RaycastHit hit = new RaycastHit(); //Track raycast hits during update
	
	// Update is called once per frame
	void Update() {
		//Destroy this projectile if disabled
		if(!gameObject.activeInHierarchy) {
			Managers.weaponManager.ReleaseProjectile(this);
			return;
		}
		
		//Safety
		if(obj==null) {
			return;
		}
		
		//Check to see if we needed to expire
		if(Time.time>spawnTime+lifeTime) {
			Managers.weaponManager.ReleaseProjectile(this);
			return;
		}
		
		//Hit detection on an nth frame
		if(Managers.gameManager.nthFrameRaycast>0) {
			// With nthFrameRaycast N, only frames where frameCount % N equals nthFrameCast cast,
			// so nthFrameCast must be 0..N-1. For example, N=3 and nthFrameCast=1 casts on frames
			// 1, 4, 7.
			if( Time.frameCount % Managers.gameManager.nthFrameRaycast == nthFrameCast ) {
				// The cast runs before this frame's move, so it covers all travel since the last
				// cast, which can span several frames.
				if(Physics.Linecast(lastPosition,transform.position,out hit,layerMask)) {	
					if(DoHit(hit.collider.gameObject)) {
						DoExplosion(hit.collider.gameObject,hit.point,hit.normal);
					}
				}
				//Always set lastPosition after checking
				lastPosition = obj.transform.position;
			}
		}
		else { //Check every frame
			if(Physics.Linecast(lastPosition,transform.position,out hit,layerMask)) {	
				if(DoHit(hit.collider.gameObject)) {
					DoExplosion(hit.collider.gameObject,hit.point,hit.normal);
				}
			}
			//Always set lastPosition each frame
			lastPosition = obj.transform.position;
		}
		
		//Movement
		obj.transform.position+=obj.transform.forward*speed*Time.deltaTime;
		
		//Particle effect safeguard
		if(particleSystem!=null && !particleSystem.isPlaying) {
			particleSystem.Play();
		}
	}
	
	void OnTriggerEnter(Collider other) {
		//Destroy this projectile if disabled
		if(!gameObject.activeInHierarchy) {
			Managers.weaponManager.ReleaseProjectile(this);
			return;
		}
		
		//Safety check to avoid self-collision
		if( other.gameObject == creator ) {
			return;
		}
		
		//Collision checks
		if(DoHit(other.gameObject)) {
			DoExplosion(other.gameObject,other.collider.ClosestPointOnBounds(transform.position),transform.forward);
		}
	}
	
	//Returns true if we should DoExplosion
	public bool DoHit(GameObject target) {
		
		//Destroy this projectile if disabled
		if(!gameObject.activeInHierarchy) {
			Managers.weaponManager.ReleaseProjectile(this);
			return false;
		}
		
		//Safety check to avoid self-collision
		if( target == creator ) {
			Managers.weaponManager.ReleaseProjectile(this);
			return false;
		}
		
		// Only Player-tagged targets take damage or effects; any other target falls through to
		// release and return true.
		if(target.tag=="Player") {	
			Character targetCharacter = target.GetComponent<Character>();
			//Health check before applying damage
			if(targetCharacter!=null) {
				// Ragdolled or dead characters use up the projectile without an explosion.
				if(targetCharacter.GetCharacterState(PlayerState.ragDoll)) {
					Managers.weaponManager.ReleaseProjectile(this);
					return false;
				}
				
				if(targetCharacter.health<=0) {
					Managers.weaponManager.ReleaseProjectile(this);
					return false;
				}
			}
			
			if(targetCharacter!=null) {
				if(targetCharacter!=creatorCharacter) {
					//Push them back
					if(target.collider.rigidbody!=null && doPhysics) {
						// Push is forward times twice the total damage. Damage 10 plus extraDamage
						// 5 gives a force of 30.
						target.rigidbody.AddForce(obj.transform.forward*2*(damage+extraDamage));
					}
					
					targetCharacter.ProjectileHit(this);
							
					//Do fire / burn
					if(playerEffects.Length>0) {
						for(int i=0;i<playerEffects.Length;i++){
							if(playerEffects[i]==null) {
								continue;
							}
							
							// An existing effect of the same type is never stacked. Only fire has
							// its expiry and creator refreshed.
							PlayerEffect tempPlayerEffect = targetCharacter.HasPlayerEffect( playerEffects[i].type );
							if(tempPlayerEffect!=null) {
								//Reset time
								if(tempPlayerEffect.type==PlayerEffectType.fire) {
									tempPlayerEffect.expireTime = Time.time+tempPlayerEffect.activeTime;
									tempPlayerEffect.creator = creator.GetComponent<Character>();
								}
							}
							else {
								//Add effect
								GameObject playerEffectObject = Instantiate(playerEffects[i].gameObject,targetCharacter.transform.position,targetCharacter.transform.rotation) as GameObject;
								playerEffectObject.transform.localScale = targetCharacter.transform.localScale;
								playerEffectObject.transform.parent = targetCharacter.transform;
								// Sits at half the target's y scale in local space, so y scale 2
								// gives local y 1.
								playerEffectObject.transform.localPosition = new Vector3(0,0.5f*targetCharacter.transform.localScale.y,0);
								PlayerEffect playerEffect = playerEffectObject.GetComponent<PlayerEffect>();
								playerEffect.Init(targetCharacter, creator.GetComponent<Character>());
								targetCharacter.AddPlayerEffect(playerEffect);
							}
						}
					}
				}
				else {
					Debug.Log("Avoiding self hit!");
				}
			}
		}
		
		// Reached by every non-Player target and by a character's own shots, so both still
		// explode.
		Managers.weaponManager.ReleaseProjectile(this);
		return true;
	}
	
	//Do requested explosions when projectile ends
	public void DoExplosion(GameObject colliderObj, Vector3 hitPoint, Vector3 hitNormal) {
		//Destroy this projectile if disabled
		if(!gameObject.activeInHierarchy) {
			Managers.weaponManager.ReleaseProjectile(this);
			return;
		}
		
		//Safety check
		if(projectileExplosions.Length==0) {
			return;
		}
		
		//Use layer instead of .tag to save performance
		int sceneryLayer = LayerMask.NameToLayer("Scenery");
		
		for(int i=0;i<projectileExplosions.Length;i++) {
			//Safety check (for dropping explosion in inspector)
			if(projectileExplosions[i]==null) {
				continue;
			}
			
			//Check for blocking conditions
			if(colliderObj!=null) {
				// Player hits skip explosions whose prefab has no ParticleSystem.
				if(colliderObj.tag=="Player" && projectileExplosions[i].obj.particleSystem==null) {
					continue;
				}
				
				// Only scenery-layer or Player-tagged colliders get explosions.
				if(colliderObj.layer!=sceneryLayer && colliderObj.tag!="Player") {
					continue;
				}
			
				if(projectileExplosions[i].sceneryOnly && colliderObj.layer!=sceneryLayer) {
					continue;
				}
				
				if(projectileExplosions[i].playersOnly && colliderObj.tag!="Player") {
					continue;
				}
				
				Character colliderObjCharacter = colliderObj.GetComponent<Character>();
				if(projectileExplosions[i].charactersOnly && colliderObjCharacter==null) {
					continue;
				}
				if(projectileExplosions[i].aliveCharactersOnly && colliderObjCharacter!=null && colliderObjCharacter.health<=0) {
					continue;
				}
				// The chance is a percentage, and 100 or more always spawns. At 25, about one hit
				// in four spawns.
				if(projectileExplosions[i].chanceOfExplosion<100 && Random.value*100>projectileExplosions[i].chanceOfExplosion) {
					continue;
				}
			}
			
			//Create explosion at impact site and face towards impact normal direction
			GameObject newExplosion = Instantiate(projectileExplosions[i].obj,hitPoint,obj.transform.rotation) as GameObject;
			// This replaces the rotation given to Instantiate, so the explosion faces along the
			// surface normal.
			newExplosion.transform.forward = hitNormal;
			
			//Play animation (ParticleSystem)
			if(newExplosion.particleSystem!=null) {
				WeaponAreaEffect weaponAreaEffect = newExplosion.GetComponent<WeaponAreaEffect>();
				if(weaponAreaEffect!=null) {
					weaponAreaEffect.owner = creator.GetComponent<Character>();
				}
				newExplosion.particleSystem.Play();
			}
		}
	}
}

/*
 * Fires pooled projectiles for its owner Character and drives the weapon's sound, animation and
 * particles. Start caches the prefab object and clones the particle systems. Init must then run
 * with an owner set, because Fire reads ownerCharacter. Each Fire call either keeps the weapon
 * warming up or puts it into the firing state, and it shoots only when the rate limit and aim
 * allow. StopFiringAnimation ends the cycle and can play the stop sound.
 */
using UnityEngine;

public class Weapon : MonoBehaviour {
	
	public WeaponState state;
	public WeaponType type;
	public Transform projectileSpawn1;
	public Projectile projectilePrefab;
	private GameObject projectilePrefabObj;
	
	private float lastFireTime;
	public float fireRate = 1f;
	public float warmupTime = 0f;
	
	public float speedScale = 0.75f;
	public float weight = 0.1f;
	public int ammo = 100;
	public bool checkIfInPlayer = true;
	public bool infiniteAmmo = false;
	/// <summary>
	/// Ammo count captured in Start, used by ReloadAmmo and AmmoPercent.
	/// </summary>
	private int startingAmmo;
	[HideInInspector]
	public GameObject owner;
	private Character ownerCharacter;
	public float forwardAngleRange = 20;
	
	public WeaponParticle[] weaponParticles;
	
	Sfx weaponSfx;
	
	public Color spawnIndicatorColor;
	
	public int numCachedProjectiles = 10;
	
	/// <summary>
	/// One-slot buffer, so the flamethrower reset in Fire reads and rewrites at most one particle.
	/// </summary>
	ParticleSystem.Particle[] particlesFixer = new ParticleSystem.Particle[1];
	
	
	void Start () {			
		startingAmmo = ammo;		
		

		if(projectilePrefab != null){
			projectilePrefabObj = projectilePrefab.gameObject;
		}
		
		foreach(WeaponParticle weaponParticle in weaponParticles){
			weaponParticle.Init();
		}
				
	}	
	
	public void Init (){
		
		foreach(WeaponParticle weaponParticle in weaponParticles){
			if(weaponParticle == null){ continue; }			
			if(weaponParticle.particleSystem == null){ continue; }
			weaponParticle.particleSystem.Stop(true);
			weaponParticle.particleSystem.Clear(true);
		}
		
		// Requires owner to be set beforehand, and Fire expects a Character component on it.
		ownerCharacter = owner.GetComponent<Character>();
		state = WeaponState.idle;
		
		weaponSfx = gameObject.GetComponent<Sfx>();
		if(weaponSfx != null){
			weaponSfx.enabled = false;
		}
		
	}
	
	public void Fire(){		
		
		if(projectilePrefabObj == null){ 
			Debug.LogWarning("No projectilePrefabObj set!");
			return; 
		}
		
		if(projectileSpawn1 == null){ 
			Debug.LogWarning("No projectileSpawn1 set!");
			return; 
		}
		
		if(owner == null){
			Debug.LogWarning("No weapon owner set!");
			return;
		}	
		
		//warmup time check
		if(Time.time < ownerCharacter.lastStartFiringTime + warmupTime){	
			state = WeaponState.warmingUp;
			if(weaponSfx != null && weaponSfx.startAudioClip != null){
				
				if(!weaponSfx.IsPlayingStartAudio() && !weaponSfx.IsPlayingUpdateAudio()){
					Managers.sfxManager.QueueSfx(SfxPlayType.start, weaponSfx);
				}				
			}
			return;
		}
		
		bool startFiringAnim = false;
		// A new firing animation is started only on the first firing call after any other state.
		if(state != WeaponState.firing){ startFiringAnim = true; }		
		
		state = WeaponState.firing;
		if(weaponSfx != null){
			if(!weaponSfx.IsPlayingUpdateAudio()){
				Managers.sfxManager.QueueSfx(SfxPlayType.updating, weaponSfx);
			}
		}
				
		//weapon fire rate limiter
		if(Time.time < lastFireTime + fireRate){ return; }
		
		//can only fire in a certain angle in front of the player
		if(Vector3.Angle(-projectileSpawn1.up, ownerCharacter.frameForward) > forwardAngleRange){ return; }
		
		
		//fire!
		lastFireTime = Time.time;		
		

		GameObject projectileObj = Managers.weaponManager.GetProjectile(projectilePrefabObj);
		if(projectileObj == null){ 
			Debug.LogWarning("Could NOT get cached projectile! "+this);
			return; 
		}
		projectileObj.transform.position = projectileSpawn1.position;
		projectileObj.transform.rotation = projectileSpawn1.rotation;
		
		projectileObj.transform.forward = owner.transform.forward;
		
		Projectile projectile = projectileObj.GetComponent<Projectile>();
			
		if(projectile == null){
			Debug.LogWarning("No projectile script found!");
			return;
		}
		
		projectile.obj = projectileObj;
		projectile.creator = owner;
		projectile.creatorCharacter = ownerCharacter;
		projectile.spawnTime = Time.time;
		projectile.fromWeaponType = type;
		projectile.extraDamage = 0;		
		if(ownerCharacter.HasPickup(PickupType.scale)){
			// With the scale pickup, extra damage is the base damage times the owner's x scale; 10
			// damage at scale 1.5 adds 15.
			projectile.extraDamage = projectile.damage * owner.transform.localScale.x;
		}
		projectile.lastPosition = projectileObj.transform.position;				
		if(Managers.gameManager.nthFrameRaycast > 0){
			// Gives each projectile a random integer from 0 up to one less than nthFrameRaycast.
			projectile.nthFrameCast = Random.Range(0, Managers.gameManager.nthFrameRaycast);
		}
		
		
		//weapon scale powerup
		Character scaleOwnerCharacter = owner.GetComponent<Character>();
		Pickup pickup = scaleOwnerCharacter.HasPickup(PickupType.scale);
		if(pickup){
			projectile.obj.transform.localScale *= pickup.GetScaledAmount();
		}
		
		projectileObj.SetActive(true);
		// A pooled object has already run Start once, so Start is sent again to reset the
		// projectile for this shot.
		projectileObj.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
		
		if(!infiniteAmmo){
			ammo --;
		}	
		
		//if the projectile is inside a gameobject then hit it straight away
		//because otherwise the bullet wont collide with the owner
		//unity can't handle bullets moving over or inside of colliders
		//have to do this manually
		if(checkIfInPlayer && Managers.gameManager.state == GameState.game){
			foreach(Character c in Managers.gameManager.sceneControl.characters){
				if(c.health <= 0){ continue; }
				
				if(c.gameObject == owner){ continue; }
				SphereCollider playerCollider = c.GetComponent<SphereCollider>();
				if(playerCollider == null){ continue; }	
				// Compares squared distance with the squared collider radius; a radius of 2 gives
				// 4, so a spawn 1.5 units from the centre (2.25) hits at once.
				float dis = playerCollider.radius * playerCollider.radius;
				if((projectileObj.transform.position - c.transform.TransformPoint(playerCollider.center)).sqrMagnitude > dis ){
					continue;
				}	
				
				projectile.DoHit(c.gameObject);
				projectile.DoExplosion(c.gameObject, projectileObj.transform.position, projectileObj.transform.forward);
								
				break;
			}		
		}
		
		if(startFiringAnim){
			StartFiringAnimation();
		}
		
		//particle effects	
		foreach(WeaponParticle weaponParticle in weaponParticles){
			if(weaponParticle == null){ continue; }			
			if(!weaponParticle.whenFiring){ continue; }		
			if(weaponParticle.particleSystem == null){ continue; }
			// Restores the emission rate that StopWeaponFiringParticles sets to zero, along with
			// the original lifetime and size.
			weaponParticle.particleSystem.emissionRate = weaponParticle.GetOriginalEmissionRate();	
			weaponParticle.particleSystem.startLifetime = weaponParticle.GetOriginalStartLifetime();
			weaponParticle.particleSystem.startSize = weaponParticle.GetOriginalStartSize();
			
			if(startFiringAnim){
				if(type == WeaponType.Flamethrower){
					// When firing restarts, a flamethrower's first live particle is set to zero
					// size and velocity before emission resumes.
					int numOfParticles = weaponParticle.particleSystem.GetParticles(particlesFixer);
					if(numOfParticles > 0){
						for(int i = 0; i < particlesFixer.Length; i++){
							particlesFixer[i].size = 0;
							particlesFixer[i].velocity = Vector3.zero;
						}
						weaponParticle.particleSystem.SetParticles(particlesFixer, numOfParticles);
					}
				}
				

			}
			
			if(!weaponParticle.particleSystem.isPlaying){
				weaponParticle.particleSystem.enableEmission = true;
				weaponParticle.particleSystem.Play(true);
			}
		}			
	}
	
	public void StartFiringAnimation(){			
		if(animation != null){
			AnimationState animState = animation["Firing"];
			if(animState != null){
				animation.clip = animState.clip;
				animation.Play();
			}
			else{
				animation.Stop();
				animation.clip = null;
			}
		}
	
	}
	
	public enum WeaponState {
		idle,
		warmingUp,
		firing,
		stopping
	}

	/// <summary>
	/// Every path calls StopSfx before changing state, because StopSfx plays the destroy sound only
	/// while the state is still firing or warmingUp. The state becomes stopping only when the
	/// Firing clip was set; otherwise it goes back to idle.
	/// </summary>
	public void StopFiringAnimation(){
		if(animation == null){
			StopSfx();
			state = WeaponState.idle;
			return;
		}
		if(animation.clip == null){
			StopSfx();
			state = WeaponState.idle;
			return;
		}
		if(animation.clip.name != "Firing"){
			StopSfx();
			state = WeaponState.idle;
			return;
		}
		animation.Stop();
		animation.clip = null;
		StopSfx();
		state = WeaponState.stopping;
	}
	
	public void StopSfx(){
		if(weaponSfx != null){			
			Managers.sfxManager.StopSfx(SfxPlayType.updating, weaponSfx);
			
			if(state == WeaponState.firing || state == WeaponState.warmingUp){			
				if(!weaponSfx.IsPlayingDestroyAudio() && weaponSfx.destroyAudioClip != null){			
					Managers.sfxManager.QueueSfx(SfxPlayType.destroy, weaponSfx);
				}
			}
		}
	}
		
	public void StopWeaponFiringParticles (){		
		foreach(WeaponParticle weaponParticle in weaponParticles){		
			if(weaponParticle == null){ continue; }				
			if(!weaponParticle.whenFiring){ continue; }
			if(weaponParticle.particleSystem == null){ continue; }
			weaponParticle.particleSystem.emissionRate = 0;
			weaponParticle.particleSystem.enableEmission = false;
			weaponParticle.particleSystem.Stop();
		}
	}	
	
	public void Destroying(){
		StopSfx();
		Destroy(gameObject);
	}
	
	public float AmmoPercent (){		
		if(startingAmmo <= 0){ return 0; }	
		// Percentage of the starting ammo, so 25 of 100 gives 25; a starting amount of zero or
		// less gives 0 instead of dividing by it.
		return ((float)ammo / startingAmmo) * 100;
	}
	
	public float GetMaxRange (){
		if(projectilePrefab == null){ return 0; }
		// Distance covered over the projectile's lifetime; a speed of 20 and a lifeTime of 2 give
		// 40.
		return projectilePrefab.speed * projectilePrefab.lifeTime;
	}
	
	public void ReloadAmmo (){
		ammo = startingAmmo;
	}
}

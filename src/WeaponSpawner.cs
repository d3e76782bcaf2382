/*
 * Puts a random weapon, or a pickup when onlyUsePickups is set, at the spawner, grows it from zero
 * scale and spins it around the spawner, and shows an indicator while something is available.
 * CheckSpawn runs every frame: when nothing is on display it starts a spawnSpeed delay in the
 * waiting state, and once that passes, idle leads to the next spawn. OnTriggerStay hands the
 * weapon to a touching character or triggers the pickup.
 */
using UnityEngine;

public enum SpawnerState {
	idle,
	spawned,
	waiting,
}

public class WeaponSpawner : MonoBehaviour {
	public float spawnSpeed = 10f;


	float nextSpawnTime;
	WeaponType currentWeaponType;
	GameObject lastSpawnedObj;
	Vector3 targetScale;

	SpawnerState state;

	public WeaponType[] limitedTypes;

	public bool onlyUsePickups = false;
	public Pickup[] pickups;
	public Pickup currentPickup;
	public bool doPickup = false;


	public GameObject spawnIndicatorObj;
	Transform spawnIndicatorTrans;
	Vector3 spawnIndicatorTargetScale;



	void Start () {
		if (spawnIndicatorObj != null) {
			// The indicator clone starts at zero scale and grows toward its prefab scale only
			// while an item is shown.
			GameObject spawnIndicatorObjClone = Instantiate( spawnIndicatorObj, transform.position, transform.rotation ) as GameObject;
			spawnIndicatorTrans = spawnIndicatorObjClone.transform;
			spawnIndicatorTargetScale = spawnIndicatorTrans.localScale;
			spawnIndicatorTrans.localScale = Vector3.zero;
		}


		ForceRespawn();
	}

	public void ForceRespawn()
	{
		if (lastSpawnedObj != null) {
			Destroy(lastSpawnedObj);
			lastSpawnedObj = null;
			
			if (spawnIndicatorTrans != null) {
				spawnIndicatorTrans.localScale = Vector3.zero;
			}
		}
		
		// Zeroing the timer lets this CheckSpawn call turn waiting into idle and spawn straight
		// away.
		nextSpawnTime = 0f;
		state = SpawnerState.waiting;
		CheckSpawn();
	}
	
	void Update () {
		CheckSpawn();
	}

	void CheckSpawn()
	{
		if (lastSpawnedObj != null) {
			if (lastSpawnedObj.transform.localScale != targetScale) {
				// The Lerp eases the scale, closing about 2×deltaTime of the remaining gap each
				// frame.
				lastSpawnedObj.transform.localScale = Vector3.Lerp( lastSpawnedObj.transform.localScale, targetScale, Time.deltaTime * 2f );
			}

			if (spawnIndicatorTrans != null) {
				bool show = true;

				// In pickup mode the indicator hides when there is no pickup, when it has been
				// triggered, or when it has a target character.
				if (onlyUsePickups) {
					if (currentPickup == null) {
						show = false;
					} else {
						if (currentPickup.IsTriggered())
							show = false;
						if (currentPickup.GetTargetCharacter() != null)
							show = false;
					}
				}

				if (show) {
					// The rim color is set only while the indicator is still growing, and comes
					// from the pickup or the spawned weapon.
					if (spawnIndicatorTrans.localScale != spawnIndicatorTargetScale) {
						spawnIndicatorTrans.localScale = Vector3.Lerp( spawnIndicatorTrans.localScale, spawnIndicatorTargetScale, Time.deltaTime * 2f );

						if (onlyUsePickups) {
							if (currentPickup != null) {
								spawnIndicatorTrans.renderer.material.SetColor("_RimColor", currentPickup.GetComponent<Pickup>().spawnIndicatorColor );
							}
						} else {
							spawnIndicatorTrans.renderer.material.SetColor("_RimColor", lastSpawnedObj.GetComponent<Weapon>().spawnIndicatorColor );
						}
					}
				} else {
					spawnIndicatorTrans.localScale = Vector3.zero;
				}
			}

			float pickupSpinSpeed = 50f;
			if (onlyUsePickups) {
				if (currentPickup != null) {
					if (currentPickup.IsTriggered() == false)
						lastSpawnedObj.transform.RotateAround( transform.position, Vector3.up, Time.deltaTime * pickupSpinSpeed);
				} else {
					if (spawnIndicatorTrans != null) {
						spawnIndicatorTrans.localScale = Vector3.zero;
					}
				}
			} else {
				lastSpawnedObj.transform.RotateAround( transform.position, Vector3.up, Time.deltaTime * pickupSpinSpeed);
			}
		}

		// A displayed weapon keeps the state spawned. Otherwise the first frame in another state
		// switches to waiting and starts the delay; for example, taken at 12s with spawnSpeed 10,
		// it becomes idle after 22s. In pickup mode this always goes to waiting, and SpawnPickup
		// refuses to replace an untriggered pickup.
		if( lastSpawnedObj != null && !onlyUsePickups ) {
			state = SpawnerState.spawned;
		} else if ( state != SpawnerState.waiting ) {
			state = SpawnerState.waiting;
			nextSpawnTime = Time.time + spawnSpeed;
		}

		if( state == SpawnerState.waiting && Time.time > nextSpawnTime ) {
			state = SpawnerState.idle;
		}
		if( state == SpawnerState.idle && lastSpawnedObj == null ) {
			Spawn();
		}

		if (onlyUsePickups) {
			if (state == SpawnerState.idle) {
				SpawnPickup();
			}
		}
	}

	void Spawn()
	{
		// If managers aren't ready, the next CheckSpawn moves to waiting, so the retry comes after
		// spawnSpeed seconds.
		if( !Managers.allReady )
			return;

		if( onlyUsePickups ) {
			SpawnPickup();
			return;
		}

		if( lastSpawnedObj != null )
			return;

		// An empty limitedTypes means any WeaponType can spawn.
		if( limitedTypes.Length == 0 ) {
			currentWeaponType = Managers.weaponManager.GetRandomType();
		} else {
			int index = Random.Range( 0, limitedTypes.Length );
			currentWeaponType = limitedTypes[index];
		}

		Weapon chosenWeapon = Managers.weaponManager.GetWeapon( currentWeaponType );

		if( chosenWeapon == null )
			return;
		if( chosenWeapon.gameObject == null ) {
			Debug.LogWarning( "No weaponTemplate gameObject ??" );
			return;
		}

		chosenWeapon.StopFiringAnimation ();

		lastSpawnedObj = Instantiate( chosenWeapon.gameObject, transform.position, transform.rotation ) as GameObject;
		// Moving by the pivot-to-center offset puts the renderer's bounds center on the spawner; a
		// center 0.5 below the pivot lifts the object 0.5.
		lastSpawnedObj.transform.position = lastSpawnedObj.transform.position + (lastSpawnedObj.transform.position - lastSpawnedObj.renderer.bounds.center);
		targetScale = lastSpawnedObj.transform.localScale;
		// The object starts at zero scale, and CheckSpawn grows it back to targetScale.
		lastSpawnedObj.transform.localScale = Vector3.zero;

		state = SpawnerState.spawned;
	}

	void SpawnPickup()
	{
		// A pickup is replaced only after it has been triggered.
		if( currentPickup != null && ! currentPickup.IsTriggered() )
			return;

		if( pickups.Length < 1 )
			return;

		Pickup chosenPickup = pickups[ Random.Range( 0, pickups.Length ) ];

		if( chosenPickup == null )
			return;

		lastSpawnedObj = Instantiate( chosenPickup.gameObject, transform.position, transform.rotation ) as GameObject;
		lastSpawnedObj.transform.position = lastSpawnedObj.transform.position + (lastSpawnedObj.transform.position - lastSpawnedObj.renderer.bounds.center);
		targetScale = lastSpawnedObj.transform.localScale;
		lastSpawnedObj.transform.localScale = Vector3.zero;
		currentPickup = lastSpawnedObj.GetComponent<Pickup>();
		
		state = SpawnerState.spawned;
	}

	void OnTriggerStay( Collider collider )
	{
		// In the idle state nothing is out yet, so contacts are ignored.
		if( state == SpawnerState.idle )
			return;

		if( onlyUsePickups ) {
			if( currentPickup == null )
				return;

			bool activatedPickup = currentPickup.TriggerPickup( collider );

			// Each stay frame restarts the respawn delay, whether or not TriggerPickup succeeded.
			nextSpawnTime = Time.time + spawnSpeed;

			if (spawnIndicatorTrans != null && activatedPickup) {
				spawnIndicatorTrans.localScale = Vector3.zero;
			}



			return;
		}
		
		if( lastSpawnedObj == null )
			return;
		

		Character character = collider.gameObject.GetComponent<Character>();
		
		if( character == null )
			return;

		if (character.levelBoss)
			return;

		// The weapon is removed only if AddWeapon accepts it; otherwise it is offered again on
		// every stay frame.
		bool pickupWeapon = character.AddWeapon ( currentWeaponType );

		if (pickupWeapon) {
			Destroy (lastSpawnedObj);
			lastSpawnedObj = null;

			if (spawnIndicatorTrans != null) {
				spawnIndicatorTrans.localScale = Vector3.zero;
			}
		}
	}

}

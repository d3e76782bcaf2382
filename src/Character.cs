/*
 * Runs one character in a Unity scene, whether a human drives it through a Controller or a
 * CharacterAI does: movement, tilting to the ground, weapons, pickups, effects, damage, death and
 * respawn. Init must run before the first Update. Each frame, Update either reads input through
 * HandleInput or runs the AI, then turns and moves through Move, fires the active weapon, and
 * casts a ray down through AlignTiltToScenery. That ray's hit is shared with LateUpdate and
 * DoDeathSpawns to place the blob shadow. Damage methods only lower health; Update notices when
 * health reaches zero, ragdolls the body and later calls Respawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Holds one bit per PlayerState. It is read and written only through SetState, GetState,
	/// GetStateExclusive and ClearState.
	/// </summary>
	BitField states = new BitField();

	public string characterName;

	/// <summary>
	/// Heading in world space. HandleInput sets it from stick1, and the AI sets it through
	/// SetDirection or SetCharacterDirection. AlignTiltToScenery may rewrite it along a slope, and
	/// death and respawn zero it.
	/// </summary>
	Vector3 direction = Vector3.zero;
	public float moveSpeed = 1;
	public float turnSpeed = 1;
	public float rotateSpeed = 1;
	public float baseWeight = 1;
	
	/// <summary>
	/// Set by HandleInput to the negated dpad x; Move turns by it, scaled by rotateSpeed, while the
	/// turning state is set.
	/// </summary>
	float turning = 0;
	
	/// <summary>
	/// Index into weapons, where -1 means no weapon is held.
	/// </summary>
	public int activeWeaponId = -1;
	public List<Weapon> weapons;
	
	Animator aniComp;
	[HideInInspector] public float lastStartFiringTime = 0;

	public Transform gunHandTrans;
	/// <summary>
	/// Set in Init to a mask with only the "Scenery" layer bit. For example, layer 8 gives 1
	/// &lt;&lt; 8 = 256.
	/// </summary>
	[HideInInspector] public LayerMask sceneryLayerMask;

	/// <summary>
	/// Rounded stick2 y at the last weapon switch. A switch is allowed only while this is 0, and it
	/// goes back to 0 once the stick returns inside the dead zone, so one flick switches once.
	/// </summary>
	float lastStick2Y = 0;
	
	public float health = 100;
	/// <summary>
	/// Copied from health in Init. Respawn restores health to it, and Update holds health there
	/// while spawning.
	/// </summary>
	[HideInInspector] public float startHealth;

	public GameObject [] colorObjs;
	public Color color = Color.white;
	
	Rigidbody rigidBodyMaster;
	
	public RagDollParts [] ragDollParts;
	/// <summary>
	/// Absolute Time.time at which a ragdolled character respawns, set at death to now plus
	/// ragDollTime.
	/// </summary>
	float ragDollRespawnTime = 0;
	public float ragDollTime = 5;

	/// <summary>
	/// These override each ragdoll part's rigidbody mass when above 0.001, and its drag when above
	/// 0.
	/// </summary>
	public float forceRagDollMass = 0;
	public float forceRagDollDrag = 0;

	public float jumpAmt = 1;

	/// <summary>
	/// Explosion force that Update applies to every ragdoll part at the death position, with radius
	/// 2.
	/// </summary>
	public float dyingKickerAmt = 100;
	
	/// <summary>
	/// Result of the latest downward scenery raycast. On a miss its point is set to y -1000.
	/// </summary>
	RaycastHit hit;
	
	public int numOfKills = 0;
	public int numOfDeaths = 0;
	/// <summary>
	/// Gets credit for the kill in Update unless it is this character. Each damage method
	/// overwrites or clears it.
	/// </summary>
	[HideInInspector] public Character lastDamageCreator = null;
	
	public CharacterAI ai;
	public Controller controller;
	
	public CharacterIcon icon;
	
	public List<Pickup> pickups;
	public List<PlayerEffect> playerEffects;
	
	public GameObject blobShadowObj;
	MeshRenderer blobShadowMeshRenderer;
	
	[HideInInspector] public Vector3 originalLocalScale;

	/// <summary>
	/// A pool of prefabs, one of which is picked at random on death. It spawns when Random.value is
	/// at most chanceOfDeathSpawnObj / 100, so 25 spawns about a quarter of the time.
	/// </summary>
	[System.Serializable]
	public class DeathSpawnObj
	{
		public GameObject[] objs;
		public Transform spawnTrans;
		public Vector3 spawnTransOffset = new Vector3();
		public bool parentToSpawnTrans = false;
		public float chanceOfDeathSpawnObj = 100.0f;
	}
	
	public DeathSpawnObj [] deathSpawnObjs;

	/// <summary>
	/// Copies of the transform taken at the start of Update. Move and AlignTiltToScenery work from
	/// these and write the position and rotation back.
	/// </summary>
	[HideInInspector] public Vector3 framePos;
	[HideInInspector] public Quaternion frameRot;
	[HideInInspector] public Vector3 frameForward;
	[HideInInspector] public TextMesh headText;

	/// <summary>
	/// Minimum seconds between weapon switches made with stick2.
	/// </summary>
	public float minWeaponSwitchTime = 0.2f;
	float lastWeaponSwitchTime = -1.0f;

	public bool runAndFire = true;

	/// <summary>
	/// A boss is deactivated with bossDead set instead of respawning, and never plays the winner's
	/// jump.
	/// </summary>
	public bool levelBoss = false;

	public void SetDirection(Vector3 dir){direction = dir;}
	
	/// <summary>
	/// Prepares the character for play: ragdoll parts initialised and turned off, state bits reset
	/// to idle, weapons rebuilt from startingWeapons, colours and icon set, and pickup and effect
	/// lists recreated.
	/// </summary>
	public void Init()
	{
		foreach(RagDollParts ragDoll in ragDollParts)
		{
			ragDoll.Init();
		}
		
		// Disables the colliders and physics of the ragdoll parts so that the main rigidbody and
		// Animator drive the character.
		RagDoll(false);
		
		aniComp = gameObject.GetComponent<Animator>();
		
		startHealth = health;
		
		states.InitBits(false);
		SetState(PlayerState.idle, true);
		
		RemoveAllWeapons();
		
		if(weapons.Count > 0) activeWeaponId = 0;

		sceneryLayerMask = 1 << LayerMask.NameToLayer("Scenery");

		// AI characters are tinted white, but the icon still receives the color field.
		if(ai != null)
		{
			SetPlayerColor(Color.white);
		}
		else
		{
			SetPlayerColor(color);
		}
		icon.Init(color);
		
		pickups = new List<Pickup>();
		playerEffects = new List<PlayerEffect>();
		
		if(blobShadowObj != null)
		{
			blobShadowMeshRenderer = blobShadowObj.GetComponent<MeshRenderer>();
			if(blobShadowMeshRenderer == null)
			{
				Debug.LogWarning("No MeshRenderer found on blobShadowObj");
				blobShadowObj = null;
			}
		}

		// OnCollisionEnter reacts only to objects tagged "Player", so every character is given
		// that tag.
		if(tag != "Player")
		{
			Debug.Log("Auto setting character as player");
			tag = "Player";
		}

		originalLocalScale = transform.localScale;

		// Each prefab is cloned under the gun hand at zero offset and unit scale, hidden, and has
		// its own collider removed before it is added and initialised.
		foreach(Weapon weapon in startingWeapons)
		{
			GameObject obj = Instantiate(weapon.gameObject) as GameObject;
			Weapon objWeapon = obj.GetComponent<Weapon>();
			if(objWeapon == null)
			{
				Debug.LogWarning("No Weapon script found!");
			}
			else
			{
				objWeapon.owner = gameObject;
				obj.transform.parent = gunHandTrans;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.identity;
				obj.transform.localScale = Vector3.one;
				obj.SetActive(false);
				if(obj.collider) Destroy(obj.collider);
				weapons.Add(objWeapon);
				objWeapon.Init();
			}
		}
		
		if(weapons.Count > 0)
		{
			// The index is set to 0 before SwitchWeapon. With -1, SwitchWeapon would only record
			// the index and return without activating the weapon object.
			activeWeaponId = 0;
			SwitchWeapon(0);
		}
	}
	
	public void SetCharacterDirection(Vector3 dir){direction = dir;}
	public Vector3 GetCharacterDirection(){return direction;}
	public void SetCharacterState(PlayerState state, bool forceOnly){SetState(state, forceOnly);}
	public bool GetCharacterState(PlayerState state){return GetState(state);}
	public void ClearCharacterState(PlayerState state){ClearState(state);}
	
	/// <summary>
	/// Returns the first entry of the given type, skipping entries that compare equal to null;
	/// returns null if none matches.
	/// </summary>
	public Pickup HasPickup(PickupType type)
	{
		foreach(Pickup pickup in pickups)
		{
			if(pickup == null) continue;
			if(pickup.type == type) return pickup;
		}
		return null;
	}
	
	public void AddPickup(Pickup pickup)
	{
		pickups.Add(pickup);
	}
	
	/// <summary>
	/// Calls Destroying on each pickup but leaves the entries in place; CleanPickups then drops the
	/// ones that compare equal to null. Respawn calls the two in that order.
	/// </summary>
	public void ClearAllPickups()
	{
		for(int i = 0; i < pickups.Count; i++)
		{
			if(pickups[i] != null) pickups[i].Destroying();
		}
	}
	
	public void CleanPickups()
	{
		pickups.RemoveAll(delegate (Pickup item){return item == null;});
	}
	
	public PlayerEffect HasPlayerEffect(PlayerEffectType type)
	{
		foreach(PlayerEffect effect in playerEffects)
		{
			if(effect == null) continue;
			if(effect.type == type) return effect;
		}
		return null;
	}
	
	public void AddPlayerEffect(PlayerEffect effect)
	{
		playerEffects.Add(effect);
	}
	
	public void ClearAllPlayerEffects()
	{
		for(int i = 0; i < playerEffects.Count; i++)
		{
			if(playerEffects[i] != null) playerEffects[i].Destroying();
		}
	}
	
	public void CleanPlayerEffects()
	{
		playerEffects.RemoveAll(delegate (PlayerEffect item){return item == null;});
	}
	
	/// <summary>
	/// Calls Destroying on every effect of the type, not just the first, and leaves the entries in
	/// the list.
	/// </summary>
	public void RemovePlayerEffect(PlayerEffectType type)
	{
		for(int i = 0; i < playerEffects.Count; i++)
		{
			if(playerEffects[i] == null) continue;
			if(playerEffects[i].type == type)
			{
				playerEffects[i].Destroying();
			}
		}
	}
	
	/// <summary>
	/// Only objects whose material has a _Color property are tinted; the rest are skipped.
	/// </summary>
	public void SetPlayerColor(Color color)
	{
		foreach(GameObject colorObj in colorObjs)
		{
			if(colorObj == null) continue;
			if(colorObj.renderer.material == null) continue;
			if(! colorObj.renderer.material.HasProperty("_Color")) continue;
			colorObj.renderer.material.color = color;
		}
	}
	
	public void ResetRagDoll()
	{
		RagDoll(false);	
	}
	
	/// <summary>
	/// With false, the parts become kinematic and stop colliding, and the main body becomes dynamic
	/// with its rotation frozen. With true, the main body is frozen and kinematic, and each part
	/// becomes dynamic, takes the body's velocity so the fall keeps its momentum, and the ragDoll
	/// state is set.
	/// </summary>
	void RagDoll(bool state)
	{
		
		if(state == false)
		{
			foreach(RagDollParts ragDoll in ragDollParts)
			{
				if(ragDoll == null) continue;
				if(ragDoll.obj == null) continue;
				if(ragDoll.obj.collider) ragDoll.obj.collider.enabled = false;
				if(ragDoll.obj.rigidbody)
				{
					ragDoll.obj.rigidbody.detectCollisions = false;
					ragDoll.obj.rigidbody.isKinematic = true;
				}
			}
			if(rigidbody != null)
			{
				rigidbody.detectCollisions = true;
				rigidbody.isKinematic = false;
				rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
			}
			if(collider) collider.enabled = true;
			if(animation) animation.enabled = true;
			Animator animator = gameObject.GetComponent<Animator>();
			if(animator != null) animator.enabled = true;
			if(blobShadowMeshRenderer != null) blobShadowMeshRenderer.enabled = true;
		}
		else
		{
			if(rigidbody)
			{
				rigidbody.detectCollisions = false;
				rigidbody.isKinematic = true;
				rigidbody.constraints = RigidbodyConstraints.FreezeAll;
			}
			if(collider) collider.enabled = false;
			if(animation) animation.enabled = false;
			Animator animator = gameObject.GetComponent<Animator>();
			if(animator != null) animator.enabled = false;
			foreach(RagDollParts ragDoll in ragDollParts)
			{
				if(ragDoll == null) continue;
				if(ragDoll.obj == null) continue;
				if(ragDoll.obj.collider) ragDoll.obj.collider.enabled = true;
				if(ragDoll.obj.rigidbody)
				{
					ragDoll.obj.rigidbody.detectCollisions = true;
					ragDoll.obj.rigidbody.isKinematic = false;
					if(forceRagDollMass > 0.001f) ragDoll.obj.rigidbody.mass = forceRagDollMass;
					if(forceRagDollDrag > 0) ragDoll.obj.rigidbody.drag = forceRagDollDrag;
					if(rigidbody)
					{
						ragDoll.obj.rigidbody.velocity = rigidbody.velocity;
						rigidbody.constraints = RigidbodyConstraints.None;
					}
				}
			}
			SetState(PlayerState.ragDoll, true);
			if(blobShadowMeshRenderer != null) blobShadowMeshRenderer.enabled = false;
		}
	}
	
	/// <summary>
	/// Restores a dead or fallen character: rebuilds the ragdoll, drops all weapons, pickups and
	/// effects, resets health, moves to a respawn point if one is found, and ends with respawnAni
	/// set and height scaled to zero, so that Update grows the character back before control
	/// resumes.
	/// </summary>
	public void Respawn()
	{
		if(levelBoss)
		{
			SetState(PlayerState.bossDead, true);
			this.gameObject.SetActive(false);
			return;
		}

		SetState(PlayerState.respawning, true);
		
		foreach(RagDollParts ragDoll in ragDollParts)
		{
			ragDoll.Reset();
		}
		
		RagDoll(false);
		
		if(weapons.Count > 0)
		{
			foreach(Weapon weapon in weapons) weapon.Destroying();
		}
		
		weapons.Clear();
		
		activeWeaponId = -1;
		
		lastDamageCreator = null;
		
		ClearAllPickups();
		CleanPickups();
		ClearAllPlayerEffects();
		CleanPlayerEffects();
		
		health = startHealth;
		
		transform.localScale = originalLocalScale;
		
		// If no scene control exists or no point is returned, the character respawns where it
		// stands.
		if(Managers.gameManager.sceneControl != null)
		{
			SpawnPoint point = Managers.gameManager.sceneControl.GetRespawnPoint(gameObject, Managers.gameManager.sceneControl.maxRecurseRespawnSearch);
			if(point != null)
			{
				transform.position = framePos = point.transform.position;
				transform.rotation = point.transform.rotation;
				point.ColorMeshes(color, true);
			}
		}
		
		states.InitBits(false);
		SetState(PlayerState.idle, true);
		direction = Vector3.zero;

		SetState(PlayerState.respawnAni, true);
		Vector3 tempScale = originalLocalScale;
		tempScale.y = 0;
		transform.localScale = tempScale;

		if(aniComp != null)
		{
			aniComp.SetBool("Run", false);
			aniComp.SetBool("Fire", false);
			aniComp.SetBool("Jump", false);
		}
		
		if(ai != null) ai.Reset();
	}
	
	/// <summary>
	/// The early returns are ordered: spawning, then ragdoll, then death are each handled before
	/// any input, movement or firing.
	/// </summary>
	void Update()
	{
		if(Managers.gameManager == null) return;
		if(Managers.gameManager.state != GameState.game) return;

		framePos = transform.position;
		frameRot = transform.rotation;
		frameForward = transform.forward;

		if(GetState(PlayerState.respawnAni) || GetState(PlayerState.respawning)) health = startHealth; //invulnerable during spawn
		
		if(GetState(PlayerState.respawning)) return;
		
		if(GetState(PlayerState.respawnAni))
		{
			//scale up
			transform.localScale = new Vector3
			(
				transform.localScale.x,
				Mathf.MoveTowards(transform.localScale.y, originalLocalScale.y, Time.deltaTime * 4.0f),
				transform.localScale.z
			);
			
			// The exact comparison works because MoveTowards stops exactly on the target. At 60
			// fps each frame adds about 0.067, so a height of 1 is reached in 15 frames.
			if(transform.localScale.y == originalLocalScale.y) SetState(PlayerState.idle, true);
			return;
		}
		
		if(GetState(PlayerState.ragDoll))
		{
			//shrink the body parts down
			if(ragDollRespawnTime - Time.time < ragDollTime * 0.5f)
			{
				foreach(RagDollParts ragDoll in ragDollParts)
				{
					if(ragDoll == null) continue;
					if(ragDoll.obj == null) continue;
					ragDoll.obj.transform.localScale = Vector3.Lerp(ragDoll.obj.transform.localScale, Vector3.zero, Time.deltaTime * (2.0f/ragDollTime));
				}
			}
			
			if(Time.time > ragDollRespawnTime) Respawn();
			
			return;
		}
		
		//Dead
		if(health <= 0)
		{
			// This branch runs once per death. RagDoll(true) sets the ragDoll state, which the
			// check above catches on later frames, and without parts Respawn restores health at
			// once.
			numOfDeaths++;

			if(lastDamageCreator != null && lastDamageCreator != this) lastDamageCreator.RegisterAKill();
			if(ai != null) ai.state = AiState.idle; //just dying
			Managers.aiManager.ClearAttackTarget(this);

			//set effects to expire long before death (in very bad circumstances you might still see some disapearing bits
			for(int i = 0; i < playerEffects.Count; i++)
			{
				if(playerEffects[i] == null) continue;
				playerEffects[i].SetExpireTime(Time.time);
			}
			
			//stops the player from firing too
			if(activeWeaponId > -1 && weapons.Count > 0)
			{
				weapons[activeWeaponId].StopFiringAnimation();
				weapons[activeWeaponId].StopWeaponFiringParticles();
			}
			
			//spawn effects
			DoDeathSpawns();

			direction = Vector3.zero; //stop going where you're going
			
			if(ragDollParts.Length > 0)
			{
				RagDoll(true);
				ragDollRespawnTime = Time.time + ragDollTime;
				
				//add force to rag doll		
				for(int i = 0; i < ragDollParts.Length; i++)
				{
					if(ragDollParts[i] == null) continue;
					if(ragDollParts[i].obj == null) continue;
					if(ragDollParts[i].obj.rigidbody == null) continue;
					ragDollParts[i].obj.rigidbody.AddExplosionForce(dyingKickerAmt, framePos, 2);
				}
			}
			else
			{
				Respawn();
			}
			return;
		}
		
		// Only characters without AI read controller input.
		if(ai == null) HandleInput();
		
		//if character under the world, respawn    
		if(framePos.y < -100)
		{
			Debug.LogWarning("A character has fallen through geometry? " + name);
			Respawn();
			transform.localScale = originalLocalScale;
		}
		
		//remove weapons with no ammo
		if(weapons.Count > 0)
		{
			for(int i = 0; i < weapons.Count; i++)
			{
				if(weapons[i].ammo < 1) RemoveWeapon(i);
			}
		}
		
		//always define these, they should be set in animation clips
		//they trigger doing stuff
		if(aniComp != null)
		{
			aniComp.SetBool("Run", false);
			aniComp.SetBool("Fire", false);
			if(ai == null) aniComp.SetBool("Jump", false);
		}
		
		if(GetState(PlayerState.firing) == false && activeWeaponId > -1 && weapons.Count > 0) weapons[activeWeaponId].StopFiringAnimation();
		
		if(GetState(PlayerState.firing) == false && activeWeaponId > -1 && weapons.Count > 0) weapons[activeWeaponId].StopWeaponFiringParticles();

		//sets up player speed
		if(activeWeaponId > -1 && weapons.Count > 0)
		{
			// Mass is the base plus the weapon weight, clamped to between 0.01 and 10. For
			// example, 1 + 2 gives 3.
			if(rigidbody != null)
			{
				rigidbody.mass = Mathf.Clamp(baseWeight + weapons[activeWeaponId].weight, 0.01f, 10);
			}
		}
		else
		{
			if(rigidbody != null) rigidbody.mass = baseWeight;
		}
		
		//do ai 
		if(ai != null) ai.DoAI();
		
		//keep tilt angle of the player ontop of surfaces of "Scenery" layer
		AlignTiltToScenery();
		
		// If the raycast missed, the hit point sits at y -1000, so this distance is large: no jump
		// is allowed and the shadow goes dark.
		float distanceFromGround = Vector3.Distance(framePos, hit.point);
		
		if(blobShadowObj != null)
		{
			// Brightness is 0.25 on the ground and falls to 0 at a quarter of jumpAmt above it.
			// For example, with jumpAmt 1 and a distance of 0.1 it is 0.9 - 0.75 = 0.15.
			float blobShadowWhite = Mathf.Clamp01(1 - distanceFromGround / jumpAmt) - 0.75f;
			blobShadowObj.renderer.material.color = new Color(blobShadowWhite, blobShadowWhite, blobShadowWhite);
		}
		
		//set idle for ending game
		if(Managers.gameTypeController.state == GameTypeState.ending)
		{
			SetState(PlayerState.idle, true);
			if(Managers.gameTypeController.winner.character == this)
			{
				if(! levelBoss && aniComp != null) aniComp.SetBool("Jump", true);
			}
			return;
		}
		
		//cannot jump in sky
		if(GetState(PlayerState.jumping) && distanceFromGround < 0.1f)
		{
			// Adds upward velocity on every frame that the jumping state is set while within 0.1
			// of the ground. For example, jumpAmt 300 with fixedDeltaTime 0.02 at timeScale 1 adds
			// 6 per frame.
			rigidbody.velocity += new Vector3(0, jumpAmt * Time.timeScale * Time.fixedDeltaTime, 0);
			if(aniComp != null) aniComp.SetBool("Jump", true);
			ClearState(PlayerState.firing);
		}
		
		if(GetState(PlayerState.running) || GetState(PlayerState.turning))
		{
			if(aniComp != null && GetState(PlayerState.running)) aniComp.SetBool("Run", true);
			Move();
		}
		
		if(GetState(PlayerState.firing) && activeWeaponId > -1 && weapons.Count > 0)
		{
			if(aniComp != null) aniComp.SetBool("Fire", true);
			weapons[activeWeaponId].Fire();
		}
	}
	
	/// <summary>
	/// Places the shadow 0.05 along the ground normal above the last hit point, turned to the frame
	/// rotation.
	/// </summary>
	void LateUpdate()
	{
		//orientate shadow mesh
		if(blobShadowObj != null)
		{
			blobShadowObj.transform.position = hit.point + hit.normal * 0.05f;
			blobShadowObj.transform.rotation = frameRot;
		}
	}
	
	/// <summary>
	/// Refreshes the ground raycast when spawns are configured, moves the shadow only if the
	/// character is above the hit point, and then rolls each entry's chance independently.
	/// </summary>
	void DoDeathSpawns()
	{
		if(deathSpawnObjs.Length > 0)
		{
			AlignTiltToScenery();
		}
		
		if(blobShadowObj != null)
		{
			//don't set shadow under sky platform
			if(framePos.y > hit.point.y)
			{
				blobShadowObj.transform.position = hit.point + hit.normal * 0.05f;
				blobShadowObj.transform.rotation = frameRot;
			}
		}
		
		foreach(DeathSpawnObj deathSpawn in deathSpawnObjs)
		{
			if(deathSpawn == null) continue;
			if(deathSpawn.objs.Length < 1) continue;
			if(UnityEngine.Random.value > (deathSpawn.chanceOfDeathSpawnObj/100.0f)) continue;
			// The int overload of Random.Range excludes its upper bound, so any element of objs
			// can be picked.
			GameObject newDeath = deathSpawn.objs[UnityEngine.Random.Range(0, deathSpawn.objs.Length)];
			if(newDeath == null) continue;
			GameObject death = Instantiate(newDeath, framePos, frameRot) as GameObject;
			if(deathSpawn.spawnTrans != null)
			{
				death.transform.position = deathSpawn.spawnTrans.position;
				death.transform.rotation = deathSpawn.spawnTrans.rotation;
				// The clone has no parent yet, so this offset is applied along world axes before
				// any parenting.
				death.transform.localPosition += deathSpawn.spawnTransOffset;
				if(deathSpawn.parentToSpawnTrans) death.transform.parent = deathSpawn.spawnTrans;
			}
			
			if(death.particleSystem != null)
			{
				// Each spawned particle system gets seed 0 before it plays.
				death.particleSystem.randomSeed = 0;
				death.particleSystem.Play();
			}
		}
	}
	
	/// <summary>
	/// Lerps the rotation toward direction at turnSpeed, then moves along the forward vector cached
	/// at the start of the frame. Speed is reduced by how far the facing is from direction, then by
	/// the weapon's speedScale while firing or jumping, then by weight.
	/// </summary>
	void Move()
	{
		//turn character towards direction
		if(direction != Vector3.zero)
		{
			if(direction == -frameForward) direction += new Vector3(0, 0, -1);	//avoids lookrotation error
			if(direction == Vector3.up || direction == -Vector3.up) return;	//avoids lookrotation error
			Quaternion qDir = new Quaternion(); qDir.SetLookRotation(direction, Vector3.up);
			transform.rotation = frameRot = Quaternion.Lerp(frameRot, qDir, Time.deltaTime * turnSpeed);
			float angleFromForward = Vector3.Angle(-frameForward, -direction);
			// Facing direction gives 1, a right angle gives 0.5, and facing away gives 0.
			float angleCheck = Mathf.Clamp01(1.0f - angleFromForward/180.0f);
			//move character forward
			if(GetState(PlayerState.running))
			{
				float movementSpeed = moveSpeed * angleCheck;
				if(GetState(PlayerState.firing) || GetState(PlayerState.jumping))
				{
					if(weapons.Count > 0 && activeWeaponId != -1)
					{
						movementSpeed *= weapons[activeWeaponId].speedScale;
					}
				}
				
				// For example, moveSpeed 4 with baseWeight 1 and weapon weight 1 gives 4 * 1 / 2 =
				// 2.
				if(activeWeaponId > -1 && weapons.Count > 0) movementSpeed *= baseWeight/(baseWeight + weapons[activeWeaponId].weight);
				
				transform.position = framePos = framePos + frameForward * (Time.deltaTime * movementSpeed);
			}
		}
		
		//turn character a bit more with player turn states
		if(GetState(PlayerState.turning))
		{
			// For example, a dpad x of -1 gives turning 1, so a rotateSpeed of 90 turns 90 degrees
			// per second.
			transform.Rotate(transform.up, turning * (Time.deltaTime * rotateSpeed));
		}
	}
	
	/// <summary>
	/// Casts down from one unit above the character against scenery only. When the ground normal
	/// differs from up by more than 5 degrees, direction is projected onto the ground plane, and
	/// slopes of 45 degrees or more are treated as flat.
	/// </summary>
	void AlignTiltToScenery()
	{
		//check surface direction
		if(Physics.Raycast(framePos + Vector3.up, -Vector3.up, out hit, float.PositiveInfinity, sceneryLayerMask))
		{
			//keep the same direction on the tilted surface
			if(Vector3.Angle(transform.up, hit.normal) > 5)
			{
				Vector3 surfaceNormal = Vector3.up;
				float maxAngle = 45;
				if(Vector3.Angle(Vector3.up, hit.normal) < maxAngle) surfaceNormal = hit.normal;
				//make a plane out of the surface normal
				Plane plane = new Plane(surfaceNormal, framePos);
				float dist = 0.0f;
				// The ray starts at the point behind the character, lifted 3 along the normal, and
				// falls back onto the plane, so the hit point minus the position is -direction
				// flattened. On flat ground with direction (1,0,0), the hit is at position +
				// (-1,0,0) and the result is (1,0,0) again.
				Ray ray = new Ray(framePos - direction + surfaceNormal * 3, -surfaceNormal);
				if(plane.Raycast(ray, out dist)) direction = -Vector3.Normalize( ray.origin + -surfaceNormal * dist - framePos);
				else Debug.Log("No plane direction hit!");
			}
		}
		else
		{
			hit.point = new Vector3(0, -1000, 0);
		}
	}
	
	void SetState(PlayerState state, bool forceOnly = false)
	{
		states.SetBit((int)state, forceOnly);
	}
	
	bool GetState(PlayerState state)
	{
		return states.CheckBit((int)state);
	}
	
	bool GetStateExclusive(PlayerState state)
	{
		return states.CheckBitExclusive((int)state);
	}
	
	void ClearState(PlayerState state)
	{
		states.ClearBit((int)state);
	}
	
	/// <summary>
	/// Returns false if there is no gun hand, a weapon of the same type is already held, or the
	/// template or its Weapon script is missing; returns true once the weapon is added.
	/// </summary>
	public bool AddWeapon(WeaponType type)
	{
		if(gunHandTrans == null) return false;
		foreach(Weapon weapon in weapons)
		{
			if(weapon.type == type) return false;
		}
		Weapon weaponTemplate = Managers.weaponManager.GetWeapon(type);
		if(weaponTemplate == null)
		{
			Debug.LogWarning("No weaponTemplate found for " + type);
			return false;
		}
		GameObject obj = Instantiate(weaponTemplate.gameObject) as GameObject;
		Weapon objWeapon = obj.GetComponent<Weapon>();
		if(objWeapon == null)
		{
			Debug.LogWarning("No Weapon script found!");
			return false;
		}
		objWeapon.owner = gameObject;
		obj.transform.parent = gunHandTrans;
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;
		obj.SetActive(false);
		if(obj.collider) Destroy(obj.collider);
		weapons.Add(objWeapon);
		objWeapon.Init();
		
		// A human who is firing and already holds a weapon keeps the current one, and the new
		// weapon stays hidden; otherwise the new weapon is shown and selected.
		if(GetState(PlayerState.firing) && weapons.Count > 1 && ai == null)
		{
			//do nothing
		}
		else
		{
			obj.SetActive(true);
			SwitchWeapon(weapons.Count-1);
		}
		
		return true;
	}
	
	public List<Weapon> startingWeapons;
	
	public void RemoveAllWeapons()
	{
		foreach(Weapon weapon in weapons) weapon.Destroying();
		weapons.Clear();
		activeWeaponId = -1;
	}
	
	/// <summary>
	/// Wraps the id into range, so with 3 weapons -1 becomes 2 and 3 becomes 0. After removal,
	/// SwitchWeapon wraps the old active index into the shorter list; for example, an active index
	/// of 2 in a list of 2 becomes 0.
	/// </summary>
	public void RemoveWeapon(int id)
	{
		if(weapons.Count < 1) return;
		id = Mathf.RoundToInt(Mathf.Repeat(id, weapons.Count));
		weapons[id].Destroying();
		weapons.RemoveAt(id);
		SwitchWeapon(activeWeaponId);
		ClearState(PlayerState.firing);
	}
	
	public void SwitchWeapon(int newId)
	{
		// Without weapons no id is held.
		if(weapons.Count == 0)
		{
			activeWeaponId = -1;
			return;
		}
		// Wraps like RemoveWeapon, so stepping past either end cycles around.
		newId = Mathf.RoundToInt(Mathf.Repeat(newId, weapons.Count));
		// With no weapon held, only the index is recorded; the weapon object is not activated or
		// initialised.
		if(activeWeaponId == -1)
		{
			activeWeaponId = newId;
			return;
		}
		
		//disable current weapon
		if(activeWeaponId >= 0 && activeWeaponId < weapons.Count)
		{
			weapons[activeWeaponId].StopFiringAnimation();
			weapons[activeWeaponId].StopWeaponFiringParticles();
			weapons[activeWeaponId].gameObject.SetActive(false);
		}
		
		//enable new weapon
		weapons[newId].gameObject.SetActive(true);
		activeWeaponId = newId;
		ClearState(PlayerState.firing);
		
		if(aniComp != null) aniComp.SetBool("Fire", false);
		lastStartFiringTime = Time.time;
		
		// Init runs on every switch, not only when the weapon is first added.
		weapons[newId].Init();
	}
	
	public Weapon GetCurrentWeapon()
	{
		if(weapons.Count < 1) return null;
		if(activeWeaponId < 0 || activeWeaponId >= weapons.Count) return null;
		return weapons[activeWeaponId];
	}
	
	/// <summary>
	/// The creator is credited only if it has a Character component. Under changed time scale,
	/// lightning bolts deal damage * timeScale and skip extraDamage, so 10 damage at timeScale 0.5
	/// deals 5. On a lethal hit, ragdoll parts are pushed from the projectile's position with the
	/// total damage as force, and Update then handles the death.
	/// </summary>
	public void ProjectileHit(Projectile projectile)
	{
		if(projectile.creator != null)
		{
			lastDamageCreator = projectile.creator.GetComponent<Character>();
		}
		else
		{
			lastDamageCreator = null;
		}
		
		//convert lightning bolt damage to game speed
		if(Time.timeScale != 1)
		{
			if(projectile.GetType() == typeof(LightningBolt))
			{
				health -= projectile.damage * Time.timeScale;
			}
			else
			{
				health -= projectile.damage + projectile.extraDamage;
			}
		}
		else
		{
			health -= projectile.damage + projectile.extraDamage;
		}
		
		
		if(health <= 0)
		{
			foreach(RagDollParts ragDoll in ragDollParts)
			{
				if(ragDoll == null) continue;
				if(ragDoll.obj == null) continue;
				if(ragDoll.obj.rigidbody == null) continue;
				ragDoll.obj.rigidbody.detectCollisions = true;
				ragDoll.obj.rigidbody.isKinematic = false;
				ragDoll.obj.rigidbody.AddExplosionForce(projectile.damage + projectile.extraDamage, projectile.obj.transform.position, 2);
			}
		}
	}
	
	/// <summary>
	/// Damage counts as per second: 20 at a deltaTime of 0.05 removes 1. Other components on this
	/// object receive TriggerAreaEffectDamage, and no receiver is required.
	/// </summary>
	public void AreaEffectDamage(WeaponAreaEffect areaEffect)
	{
		health -= areaEffect.damage * Time.deltaTime;
		if(areaEffect.owner != null)
		{
			lastDamageCreator = areaEffect.owner;
		}
		else
		{
			lastDamageCreator = null;
		}
		SendMessage("TriggerAreaEffectDamage", areaEffect, SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Unless oneOff is set, damage is treated as per second and scaled by deltaTime.
	/// </summary>
	public void DoDamage(float damage, Character source = null, bool oneOff = false)
	{
		if(oneOff == false)
		{
			health -= damage * Time.deltaTime;
		}
		else
		{
			health -= damage;
		}
		if(source != null)
		{
			lastDamageCreator = source;
		}else{
			lastDamageCreator = null;
		}
	}
	
	public void RegisterAKill()
	{
		numOfKills++;
	}
	
	void HandleInput()
	{	
		// Input is polled only on even frames; the direction and states carry over to the odd
		// frames.
		if(Time.frameCount % 2 != 0) return;

		if(controller == null)
		{
			Debug.Log("No player controller set!");
			return;
		}
		
		// Stick x maps to world x and stick y to world z, both negated.
		direction = new Vector3(-controller.stick1.x, 0, -controller.stick1.y);

		bool wasFiring = GetState(PlayerState.firing);
		SetState(PlayerState.idle, true);
		
		if(direction != Vector3.zero)
		{
			ClearState(PlayerState.idle);
			SetState(PlayerState.running, false);
		}
		
		if(controller.fire)
		{
			SetState(PlayerState.firing, false);
			if(wasFiring == false) lastStartFiringTime = Time.time;
		}
		
		if(controller.jump)
		{
			SetState(PlayerState.jumping, false);
		}
		
		//turn with dpad left-right
		turning = -controller.dpad.x;
		if(turning != 0) SetState(PlayerState.turning, false);
		
		//switch weapon with stick2 down-up
		if(Time.time > lastWeaponSwitchTime + minWeaponSwitchTime && lastStick2Y == 0 && Mathf.Round(controller.stick2.y) != lastStick2Y)
		{
			lastStick2Y = Mathf.Round(controller.stick2.y);
			lastWeaponSwitchTime = Time.time;
			if(controller.stick2.y > controller.stick2DeadZone)
			{
				SwitchWeapon(activeWeaponId-1);
			}
			else if(controller.stick2.y < -controller.stick2DeadZone)
			{
				SwitchWeapon(activeWeaponId+1);
			}
		}
		
		if(controller.stick2.y < controller.stick2DeadZone && controller.stick2.y > -controller.stick2DeadZone)
		{
			lastStick2Y = 0.0f;
		}
	}
	
	/// <summary>
	/// Only an armed character provokes a fight. An AI opponent that is not already attacking
	/// targets this character, and this character's AI targets the other object, which may be null
	/// if it has no Character.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if(activeWeaponId == -1) return;
		if(collision.gameObject.tag != "Player") return;
		
		Character otherPerson = collision.gameObject.GetComponent<Character>();
		if(otherPerson != null && otherPerson.ai != null && otherPerson.ai.state != AiState.attacking)
		{
			otherPerson.ai.SetState(AiState.attacking);
			otherPerson.ai.attackTarget = this;
		}
		
		if(ai != null)
		{
			ai.SetState(AiState.attacking);
			ai.attackTarget = collision.gameObject.GetComponent<Character>();
		}
	}
}

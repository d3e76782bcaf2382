using UnityEngine;

/// <summary>
/// Visual Lightning Bolt using Particle Collider
/// Used on the lightning gun
/// </summary>
public class LightningBolt : Projectile {
	/// <summary>LightningBolt use ragdols to determine the bolt position</summary>
	public LayerMask sceneryLayer;
	public LayerMask characterLayer;

	/// <summary>Where the lightning bolt starts</summary>
	private Vector3 startPos;

	private RaycastHit hit;
	private RaycastHit[] hits;
	/// <summary>How fast the lightning "moves"</summary>
	public float boltSpeed = 1f;
	public float scale = 1f;
	public float density = 1f;
	public Material particleMat;
	
	private Perlin noise; // Where all the magic lightning happens
	private float oneOverZigs; // Where all the magic lightning happens
	public Vector2 minMax;
	public float particleScale = 0.1f;
	
	private ParticleSystem pSystem;
	private ParticleSystem.Particle[] particles;
	
	private bool running; // Bolt on or off

	// Use this for initialization
	private void Start () {
		// Start is sent again on each reuse from the pool, so a reused bolt finds its target anew.
		running = false;
		pSystem = particleSystem;
		if (pSystem == null){
			pSystem = gameObject.AddComponent<ParticleSystem>();
		}
		pSystem.playOnAwake = false;// Do not start ParticleSystem automatically
		pSystem.Stop();
		pSystem.enableEmission = false;// Don't emit automatically
		if (particleMat != null){// Add a material to the ParticleSystem
			pSystem.renderer.material = particleMat;
		}
	}
	
	// Update is called once per frame
	private void Update () {
		if (pSystem == null) return;
		// The bolt is tied to its creator and current lightning gun; losing either hides it.
		if (creatorCharacter == null){
			gameObject.SetActive(false);
			return;
		}

		if (Time.time > spawnTime + lifeTime){ // If projectile time is over, deactivate
			running = false;
			noise = null;// Reset line
			pSystem.Stop();
			gameObject.SetActive(false);
			return;
		}
		
		Weapon weapon = creatorCharacter.GetCurrentWeapon();
		if (weapon == null){
			gameObject.SetActive(false);
			return;
		}

		if (weapon.type != WeaponType.LightningGun){// Deactivate if not using the weapon anymore
			gameObject.SetActive(false);
			return;
		}
		
		// Set start position
		startPos = weapon.projectileSpawn1.position;
		transform.position = startPos;

		// Only do explosion and find lightning bolt target once
		if (!running){
			if (!Physics.Raycast(startPos, creator.transform.forward, out hit, float.PositiveInfinity, sceneryLayer)){
				gameObject.SetActive(false);
				Debug.Log("No scenery hit!");
				return;
			}
			
			// doExplosion
			DoExplosion(hit.collider.gameObject, hit.point, hit.normal);
		}
		running = true;

		// Lightning goes to the scenery hit
		Vector3 offsetVec = hit.point - startPos;
		float offsetDist = offsetVec.sqrMagnitude;
		// Count scales with squared distance, e.g. 5 units at density 1 gives 25 before clamping
		// to minMax.
		int numParticles = Mathf.FloorToInt(Mathf.Clamp(offsetDist * density, minMax.x, minMax.y));
		if (numParticles < 1){ // Always show the lightning bolt
			numParticles = 1;
		}
		
		// Inverse local space
		Vector3 calcVec = transform.InverseTransformPoint(hit.point);
		
		if (noise == null){
			noise = new Perlin();
		}

		float timex = Time.time * boltSpeed * 0.1365143f;
		float timey = Time.time * boltSpeed * 1.21688f;
		float timez = Time.time * boltSpeed * 2.5564f;
		
		
		// Noise offset grows along the bolt from zero at the muzzle to full scale near the target.
		float oneOverZigs = 1f / numParticles;
		
		// Particles are rebuilt every frame so the bolt follows the moving muzzle.
		pSystem.Clear(); // Re clear particles
		
		Vector3 position;
		Vector3 offset;
		
		for (int i = 0; i < numParticles; i++){
			position = Vector3.Lerp(Vector3.zero, calcVec, (float)i/numParticles);
			offset = new Vector3(noise.Noise(timex + position.x, timex + position.y, timex + position.z), noise.Noise(timey + position.x, timey + position.y, timey + position.z), noise.Noise(timez + position.x, timez + position.y, timez + position.z));
			position += offset * scale * (i * oneOverZigs);
			pSystem.Emit(position, Vector3.zero, particleScale, lifeTime, Color.white);
		}
		
		
		// Check lightning bolt damage
		hits = Physics.RaycastAll(startPos, offsetVec, offsetVec.magnitude, characterLayer);
		int numKills = 0;
		Character character;
		foreach(RaycastHit hit in hits){
			if (hit.collider.gameObject.tag != "Player") continue;
			
			character = hit.collider.gameObject.GetComponent<Character>();
			if (character == null) continue;
			if (character == creatorCharacter) continue;// do not damage creator
			
			character.ProjectileHit(this);
			
			if (character.health <= 0){
				numKills++;
			}
		}
		
		if (numKills > 1){
			Debug.Log(creatorCharacter.name + " killed " + numKills + " players with the lightning gun!");
		}
		
	}
}

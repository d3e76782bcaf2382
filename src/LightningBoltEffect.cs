/*
 * Draws a flickering bolt from this object to target by rebuilding a particle line every frame.
 * Start readies a particle system that never emits by itself. Update then clears it and emits
 * numParticles still particles along the segment, in this transform's local space. Each particle
 * is pushed off the line by Perlin noise that grows from zero at this end toward scale at the
 * target.
 */
using UnityEngine;

public class LightningBoltEffect : MonoBehaviour
{
    public Transform target;
    public float particleScale = 0.1f;
    public float boltSpeed = 1.0f;
    public float scale = 1.0f;
    public float lifeTime = 1.0f;
    public int numParticles = 100;
    private ParticleSystem pSystem;
    public Material particleMat;
    private Perlin noise;
    private float oneOverZigs;
    private ParticleSystem.Particle[] particles;

    void Start()
    {
        pSystem = particleSystem;
        if (pSystem == null){
            pSystem = gameObject.AddComponent<ParticleSystem>();
        }
        // Emission is off so that only the Emit calls in Update make particles.
        pSystem.playOnAwake = false;
        pSystem.Stop();
        pSystem.enableEmission = false;
        if (particleMat != null)
        {          
            pSystem.renderer.material = particleMat;
        }
    }

    void Update()
    {
        if (pSystem == null)
        {
            return;
        }
        if (target == null){
            return;
        }
        if (noise == null){
            noise = new Perlin();
        }
        float t = Time.time * boltSpeed;
        float timeX = t * 0.1365143F;
        float timeY = t * 1.21688F;
        float timeZ = t * 2.5564F;
        float divider = 1f/numParticles;
        pSystem.Clear();
        for (int i = 0; i < numParticles; i++)
        {
            Vector3 position = Vector3.Lerp(Vector3.zero, transform.InverseTransformPoint(target.position), (float)i/numParticles);
            Vector3 offset = new Vector3(noise.Noise(timeX + position.x, timeX + position.y, timeX + position.z),noise.Noise(timeY + position.x, timeY + position.y, timeY + position.z),noise.Noise(timeZ + position.x, timeZ + position.y, timeZ + position.z));
            // i * divider equals i / numParticles. With 100 particles, particle 50 gets half the
            // noise offset and the last one gets 0.99 of it.
            position += (offset * scale * (i * divider));
            pSystem.Emit(position, Vector3.zero, particleScale, lifeTime, Color.white);
        }
    }
}

// Stands in for the engine's particle system: emitted particles that age in game time and die at their lifetime.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position, velocity;
			public float size, lifetime, startLifetime;
			public Color color;
		}

		public Color startColor = Color.white;
		public float startSize = 1, startLifetime = 5, emissionRate = 10, duration = 5;
		public bool enableEmission = true, playOnAwake = true, loop = true;
		/// <summary>
		/// The seed is never read in this stub, where nothing is randomized.
		/// </summary>
		public uint randomSeed;
		[NonSerialized] List<Particle> particles = new List<Particle>();
		[NonSerialized] bool playing;
		[NonSerialized] float synced, playStart, toEmit;

		// Ages the particles and emits what the rate gives since the last look; nothing ticks by itself.
		void Sync()
		{
			float dt = Time.time - synced;
			synced = Time.time;
			if (dt <= 0) return;
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				Particle p = particles[i];
				p.lifetime -= dt;
				p.position += p.velocity * dt;
				if (p.lifetime <= 0) particles.RemoveAt(i); else particles[i] = p;
			}
			if (!playing) return;
			float emitting = dt, aged = 0;
			// A burst that ended before now: its particles have aged since it stopped.
			if (!loop && Time.time - playStart >= duration) { emitting = Math.Max(0, duration - (Time.time - dt - playStart)); aged = Time.time - playStart - duration; playing = false; }
			if (!enableEmission || emissionRate <= 0) return;
			toEmit += emissionRate * emitting;
			int n = (int)toEmit;
			toEmit -= n;
			// New particles start at the transform's position with no velocity here, while Unity
			// spreads them by the emission shape and start speed.
			for (int i = 0; i < n; i++) Emit(transform.position, Vector3.zero, startSize, startLifetime - aged, startColor);
		}

		public bool isPlaying { get { Sync(); return playing; } }
		public int particleCount { get { Sync(); return particles.Count; } }

		public void Play(bool withChildren = true)
		{
			Sync();
			if (!playing) { playing = true; playStart = Time.time; toEmit = 0; }
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Play(false);
		}

		public void Stop(bool withChildren = true)
		{
			Sync();
			playing = false;
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Stop(false);
		}

		public void Clear(bool withChildren = true)
		{
			Sync();
			particles.Clear();
			if (withChildren) foreach (ParticleSystem ps in Children()) ps.Clear(false);
		}

		public bool IsAlive(bool withChildren = true)
		{
			if (isPlaying || particleCount > 0) return true;
			if (withChildren) foreach (ParticleSystem ps in Children()) if (ps.IsAlive(false)) return true;
			return false;
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color color)
		{
			Sync();
			Particle p = new Particle();
			p.position = position;
			p.velocity = velocity;
			p.size = size;
			p.lifetime = p.startLifetime = lifetime;
			p.color = color;
			if (lifetime > 0) particles.Add(p);
		}

		public int GetParticles(Particle[] buffer)
		{
			Sync();
			int n = Math.Min(buffer.Length, particles.Count);
			particles.CopyTo(0, buffer, 0, n);
			return n;
		}

		// The system's particles become the first size of the buffer.
		public void SetParticles(Particle[] buffer, int size)
		{
			Sync();
			particles.Clear();
			for (int i = 0; i < size; i++) particles.Add(buffer[i]);
		}

		List<ParticleSystem> Children()
		{
			List<ParticleSystem> list = new List<ParticleSystem>();
			foreach (Transform t in transform.children) list.AddRange(t.gameObject.GetComponentsInChildren<ParticleSystem>());
			return list;
		}

		internal override void EngineAwake() { synced = Time.time; if (playOnAwake) Play(false); }
	}

	public sealed class ParticleSystemRenderer : Renderer { }
}

// Stands in for the engine's sound: clips with a length, sources that play for that long, the listener's volume and pause.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float clipLength;
		public AudioClip(string name, float length) { this.name = name; clipLength = length; }
		public float length { get { return clipLength; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, pan;
		public bool loop, playOnAwake = true, ignoreListenerVolume;
		[NonSerialized] bool playing;
		[NonSerialized] float endTime;

		// Sound runs in real time (1/60 s a frame), not scaled by Time.timeScale; AudioListener.pause holds it.
		public bool isPlaying
		{
			get
			{
				if (!playing || clip == null) return false;
				if (loop || AudioListener.clock < endTime) return true;
				playing = false;
				return false;
			}
		}

		public void Play()
		{
			playing = clip != null;
			float p = Math.Abs(pitch);
			endTime = p < 1e-6f ? float.MaxValue : AudioListener.clock + (clip != null ? clip.length : 0) / p;
		}

		public void Stop() { playing = false; }

		internal override void EngineAwake() { if (playOnAwake && enabled) Play(); }
	}

	public static class AudioListener
	{
		public static float volume = 1;
		public static bool pause;
		internal static float clock;
	}
}

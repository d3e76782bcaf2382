/*
 * Plays up to three clips tied to one object (at start, while updating and when destroyed), each
 * on an audio source lent by Managers.sfxManager. Start, Update and Destroying only queue requests
 * with the manager. Sources arrive through the Set...AudioSource methods, and PlaySfx sets clip,
 * volume, pan and pitch on the sources it holds and starts them. Update hands each source back
 * through FreedSource once it stops playing and clears the field, and Finish releases or fades
 * every held source at once.
 */
using UnityEngine;

public class Sfx : MonoBehaviour
{
    //SFX clips need to do different things: Start clip, updating clip...? Clips that stop other clips?
	public AudioClip startAudioClip;
	public AudioClip updateAudioClip;
	public AudioClip destroyAudioClip;

	public AudioSource startAudioSource;
	public AudioSource updateAudioSource;
	public AudioSource destroyAudioSource;

	public float startAudioVolume = 1;
	public float updatingAudioVolume = 1;
	public float destroyAudioVolume = 1;

	public bool enableOnStart = true;
	public bool loopUpdateClip;
	bool alreadyPlayedUpdateClip;
	public bool delayUpdate;
	public bool updatePanAndVol = true;

	public float startRandomPitchShift = 0;
	public float updateRandomPitchShift = 0;
	public float destroyRandomPitchShift = 0;

	public void SetStartAudioSource(AudioSource aSource)
	{
		if (aSource == null) return; //why would you do this, yo?
		startAudioSource = aSource;
	}
	
	public void SetUpdateAudioSource(AudioSource aSource)
	{
		if (aSource == null) return; //why would you do this, yo?
		updateAudioSource = aSource;
	}

	public void SetDestroyAudioSource(AudioSource aSource)
	{
		if (aSource == null) return; //why would you do this, yo?
		destroyAudioSource = aSource;
	}

	public bool IsPlayingStartAudio()
	{
		if (startAudioSource != null)
		{
			return startAudioSource.isPlaying;
		}
		return false;
	}

	public bool IsPlayingUpdateAudio()
	{
		if (updateAudioSource != null)
		{
			return updateAudioSource.isPlaying;
		}
		return false;
	}

	public bool IsPlayingDestroyAudio()
	{
		if (destroyAudioSource != null)
		{
			return destroyAudioSource.isPlaying;
		}
		return false;
	}
	
	/// <summary>
	/// Lets a caller find which Sfx holds a given source; a null source matches none.
	/// </summary>
	public bool UsingAudioSource(AudioSource source)
	{
		if (source == null) return false;
		if (startAudioSource == source) return true;
		if (updateAudioSource == source) return true;
		if (destroyAudioSource == source) return true;
		return false;
	}

	public float GetScenePanning()
	{
		if (Managers.gameManager.sceneControl == null) return 0;
		// Pan follows x across the scene width: with sceneXZAudioSize.x 10, x 5 gives 0.5 and x
		// -20 clamps to -1.
		float panning = transform.position.x / Managers.gameManager.sceneControl.sceneXZAudioSize.x;
		panning = Mathf.Clamp(panning, -1, 1);
		
		return panning;
	}

	public float GetSceneVolume()
	{
		if (Managers.gameManager.sceneControl == null) return 1;
		float vol = transform.position.z / Managers.gameManager.sceneControl.sceneXZAudioSize.y;
		// Maps z onto volume from front to back: with sceneXZAudioSize.y 10, z -10 gives 1, z 0
		// gives 0.5 and z 5 gives 1 - 0.75 = 0.25; values past that range clamp to 0..1.
		vol = 1 - (vol + 1) * 0.5f;
		vol = Mathf.Clamp(vol, 0, 1);
		return vol;
	}

	public void PlaySfx(SfxPlayType type)
	{
		float panning = GetScenePanning();
		float vol = GetSceneVolume();
		
		// For a single type or 'all', a clip plays only if its source has already been assigned.
		if (type == SfxPlayType.both || ((type == SfxPlayType.start || type == SfxPlayType.all) && startAudioSource != null))
		{
			startAudioSource.clip = startAudioClip;
			startAudioSource.volume = startAudioVolume * vol;
			startAudioSource.pan = panning;
			// Pitch lands evenly within 1 ± shift, so a shift of 0.1 gives 0.9 to 1.1; a zero
			// shift still sets 1.0, since a lent source may carry another pitch.
			if (startRandomPitchShift != 0) startAudioSource.pitch = 1.0f + (Random.value - 0.5f) * 2 * startRandomPitchShift;
			else startAudioSource.pitch = 1.0f;
			startAudioSource.Play();
		}
		if (type == SfxPlayType.both || ((type == SfxPlayType.updating || type == SfxPlayType.all) && updateAudioSource != null))
		{
			updateAudioSource.clip = updateAudioClip;
			updateAudioSource.loop = loopUpdateClip;
			updateAudioSource.volume = updatingAudioVolume * vol;
			updateAudioSource.pan = panning;
			if (updateRandomPitchShift != 0) updateAudioSource.pitch = 1.0f + (UnityEngine.Random.value - 0.5f) * 2 * updateRandomPitchShift;
			else updateAudioSource.pitch = 1.0f;
			updateAudioSource.Play();
		}
		if (type == SfxPlayType.both || ((type == SfxPlayType.destroy || type == SfxPlayType.all) && destroyAudioSource != null))
		{
			destroyAudioSource.clip = destroyAudioClip;
			destroyAudioSource.volume = destroyAudioVolume * vol;
			destroyAudioSource.pan = panning;
			if (destroyRandomPitchShift != 0) destroyAudioSource.pitch = 1.0f + (UnityEngine.Random.value - 0.5f) * 2 * destroyRandomPitchShift;
			else destroyAudioSource.pitch = 1.0f;
			destroyAudioSource.Play();
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// With enableOnStart false the component is disabled and the start clip is not queued.
		enabled = enableOnStart;
		alreadyPlayedUpdateClip = false;
		if (startAudioClip != null  && enableOnStart)
		{
			Managers.sfxManager.QueueSfx(SfxPlayType.start, this);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!enabled) return;

		// The update clip is requested only while no update source is held; a looping clip is
		// queued again on each such frame, a one-shot clip just once per Start.
		if (updateAudioSource == null && updateAudioClip != null)
		{
			bool willPlayUpdate = true;
			// With delayUpdate the request waits until the start clip has finished playing.
			if (delayUpdate && startAudioSource != null && startAudioSource.isPlaying) willPlayUpdate = false;
			if (willPlayUpdate)
			{
				if (loopUpdateClip) Managers.sfxManager.QueueSfx(SfxPlayType.updating, this);
				else if (!alreadyPlayedUpdateClip)
				{
					Managers.sfxManager.QueueSfx(SfxPlayType.updating, this);
					alreadyPlayedUpdateClip = true;
				}
			}
		}
		
		if (startAudioSource != null && !startAudioSource.isPlaying)
		{
			Managers.sfxManager.FreedSource(startAudioSource);
			startAudioSource = null;
		}
		// A looping update source is kept even when it is not playing, so here only Finish
		// releases it.
		if (updateAudioSource != null && !updateAudioSource.isPlaying && !loopUpdateClip)
		{
			Managers.sfxManager.FreedSource(updateAudioSource);
			updateAudioSource = null;
		}
		if (destroyAudioSource != null && !destroyAudioSource.isPlaying)
		{
			Managers.sfxManager.FreedSource(destroyAudioSource);
			destroyAudioSource = null;
		}
	}

	public void Destroying()
	{	
		if (destroyAudioClip != null)
		{
			// Nothing is queued when no destroy clip is set.
			Managers.sfxManager.QueueSfx(SfxPlayType.destroy, this);
		}
	}

	//fadeOut is used for SceneScale currently
	public void Finish(bool fadeOut = false)
	{
		if (startAudioSource != null)
		{
			if (fadeOut)
			{
				//Just fade and not manage as this sound sounds eh if it audiosources switch a lot
				Managers.sfxManager.FadeOutSource(startAudioSource);
				// Clearing the field after the hand-off keeps Update from also passing this source
				// to FreedSource.
				startAudioSource = null;
			}
			else
			{
				Managers.sfxManager.FreedSource(startAudioSource);
				startAudioSource = null;
			}
		}
		if (updateAudioSource != null)
		{
			if (fadeOut)
			{
				Managers.sfxManager.FadeOutSource(updateAudioSource);
				updateAudioSource = null;
			}
			else
			{
				Managers.sfxManager.FreedSource(updateAudioSource);
				updateAudioSource = null;
			}
		}
		if (destroyAudioSource != null)
		{
			if (fadeOut)
			{
				Managers.sfxManager.FadeOutSource(destroyAudioSource);
				destroyAudioSource = null;
			}
			else
			{
				Managers.sfxManager.FreedSource(destroyAudioSource);
				destroyAudioSource = null;
			}
		}
	}
}

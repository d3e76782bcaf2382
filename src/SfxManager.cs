/*
 * Manages a fixed pool of AudioSources that Sfx components borrow for their start, updating and
 * destroy sounds. QueueSfx takes sources from the front of freeSources, gives them to the Sfx and
 * records the Sfx in activeSfxs. StopSfx, the fade-out in Update and the reclaiming in
 * RefreshFreeSources return sources to the pool. Update also keeps the pan and volume of active
 * Sfx in step with the scene. Until Awake2 has built the pool, GetFreeSource finds an empty list
 * and returns null.
 */
using UnityEngine;
using System.Collections.Generic;
 
public class SfxManager : Manager {
	
	public int maxAudioSources = 10;
	/// <summary>
	/// Number of sources currently handed out, recomputed each frame as pool size minus free
	/// sources; with 10 sources and 7 free it is 3.
	/// </summary>
	public int numOfSfxPlaying;
	private List<AudioSource> audioSources = new List<AudioSource>();
	public List<AudioSource> freeSources = new List<AudioSource>();	
	public List<AudioSource> fadeOutSources = new List<AudioSource>();		
	public List<Sfx> activeSfxs;
	public float fadeOutSpeed = 1f;

	public override void Awake2(){
		for(int i = 0; i < maxAudioSources; i++){
			GameObject sourceObj = new GameObject("SfxAudioSource "+i);
			sourceObj.transform.parent = transform;

			AudioSource newSource = sourceObj.AddComponent<AudioSource>();
			newSource.playOnAwake = false;
			newSource.enabled = false;	
			newSource.volume = 1;
			newSource.pitch = Time.timeScale;
			audioSources.Add(newSource);	
			freeSources.Add(newSource);
		}
	}
	
	void Start(){		
		activeSfxs = new List<Sfx>();
	}
	
	void Update(){
		numOfSfxPlaying = audioSources.Count - freeSources.Count;
		//REFRESH ANY FADE OUT AUDIO
		bool refreshFadeoutSources = false;
		for(int i = 0; i < fadeOutSources.Count; i++){
			// Volume drops by fadeOutSpeed per second, so with the default of 1 a full-volume
			// source goes silent after one second.
			fadeOutSources[i].volume = Mathf.MoveTowards(fadeOutSources[i].volume, 0, Time.deltaTime * fadeOutSpeed);
			if(fadeOutSources[i].volume == 0){
				RemoveSfxBySource(fadeOutSources[i]);				
				fadeOutSources[i].volume = 1;
				FreedSource(fadeOutSources[i]);
				// Entries are set to null rather than removed inside the loop so the indices stay
				// valid; the null slots are purged in one pass afterwards.
				fadeOutSources[i] = null;
				refreshFadeoutSources = true;
			}
		}
		if(refreshFadeoutSources){
			fadeOutSources.RemoveAll(item => item == null);
		}
		
		
		// Each RemoveAt is followed by i-- so the entry that shifts into slot i is still visited.
		for(int i = 0; i < activeSfxs.Count; i++){
			Sfx sfx = activeSfxs[i];
			if(sfx == null){
				activeSfxs.RemoveAt(i);
				i--;
			}		
			else{			
				if(sfx.updatePanAndVol){
					float pan = sfx.GetScenePanning();
					float sceneVol = sfx.GetSceneVolume();
					if(sfx.startAudioSource != null){
						// Each source keeps its own base volume scaled by the scene volume; a base
						// of 0.8 and a scene volume of 0.5 give 0.4.
						sfx.startAudioSource.volume = sfx.startAudioVolume * sceneVol;
						sfx.startAudioSource.pan = pan;
					}
					if(sfx.updateAudioSource != null){
						sfx.updateAudioSource.volume = sfx.updatingAudioVolume * sceneVol;
						sfx.updateAudioSource.pan = pan;
					}
					if(sfx.destroyAudioSource != null){
						sfx.destroyAudioSource.volume = sfx.destroyAudioVolume * sceneVol;
						sfx.destroyAudioSource.pan = pan;
					}
				}
				if(sfx.IsPlayingStartAudio()){
					continue;
				}
				else if(sfx.IsPlayingUpdateAudio()){
					continue;
				}
				else if(sfx.IsPlayingDestroyAudio()){
					continue;
				}
				else{
					// An Sfx leaves the active list once none of its three sounds is playing. Its
					// sources are not freed here; RefreshFreeSources picks up the finished ones
					// when the free list is empty.
					activeSfxs.RemoveAt(i);
					i--;
				}
			}		
		}	
	}
	
	Sfx FindSfxBySource(AudioSource source){		
		foreach(Sfx sfx in activeSfxs){
			if(sfx.UsingAudioSource(source)){
				return sfx;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Reclaims handed-out sources that are enabled but have no clip or have stopped playing: it
	/// disables them, adds them back to freeSources and drops any Sfx still using them. Disabled
	/// sources are treated as already free, so only their Sfx entry is cleared.
	/// </summary>
	void RefreshFreeSources (){
		
		foreach(AudioSource source in audioSources){	
			if(source == null){ continue; }				
			if(!source.enabled){
				RemoveSfxBySource(source);				
				continue;
			}			

			if(source.clip == null){
				source.enabled = false;
				freeSources.Add(source);
				RemoveSfxBySource(source);				
				continue;
			}
			if(!source.isPlaying){
				source.clip = null;
				source.enabled = false;
				freeSources.Add(source);
				RemoveSfxBySource(source);				
				continue;
			}	
		}
		
	}
	
	void RemoveSfxBySource(AudioSource source){
		for(int i = 0; i < activeSfxs.Count; i++){			
			Sfx sfx = activeSfxs[i];	
			if(sfx == null){ continue; }		
			if(sfx.UsingAudioSource(source)){
				activeSfxs.RemoveAt(i);	
				i--;			
			}		
		}		
		activeSfxs.RemoveAll(item => item == null);
	}
		
	/// <summary>
	/// Refreshes only when the list is empty, then enables and hands out the front source. Returns
	/// null if nothing can be reclaimed, and QueueSfx passes that null straight on to the Sfx.
	/// </summary>
	AudioSource GetFreeSource (){
		if(freeSources.Count == 0){
			RefreshFreeSources();
		}
	
		if(freeSources.Count == 0){
			Debug.LogWarning("No free audio sources. Increase maxAudioSources?");
			return null;
		}	
		
		AudioSource source = freeSources[0];
		if(source == null){ return null; }//source may have been destroyed
		source.enabled = true;
		freeSources.RemoveAt(0);
		return source;
	}
	
	public void QueueSfx(SfxPlayType type, Sfx sfx){
		switch (type) {
			case SfxPlayType.start:
				sfx.SetStartAudioSource(GetFreeSource());
				break;
			case SfxPlayType.updating:
				sfx.SetUpdateAudioSource(GetFreeSource());
				break;
			case SfxPlayType.destroy:
				sfx.SetDestroyAudioSource(GetFreeSource());
				break;
			// Takes three sources, and any of them can be null if the pool runs out partway
			// through.
			case SfxPlayType.all:
				sfx.SetStartAudioSource(GetFreeSource());
				sfx.SetUpdateAudioSource(GetFreeSource());
				sfx.SetDestroyAudioSource(GetFreeSource());
				break;
		}
		
		sfx.PlaySfx(type);	
		activeSfxs.Add(sfx);	
	}
		
	/// <summary>
	/// Resets volume, clip and loop so the next user starts from a clean source. A source already in
	/// the free list, such as one reclaimed while its Sfx still held it, is not added again.
	/// </summary>
	public void FreedSource (AudioSource aSource){
		if(aSource == null){ return; }
		if(freeSources.Contains(aSource)){ return; }
		if(aSource.isPlaying){
			aSource.Stop();
		}
		aSource.volume = 1;
		aSource.enabled = false;	
		aSource.clip = null;
		aSource.loop = false;
		freeSources.Add(aSource);
	}
	
	public void FadeOutSource (AudioSource aSource){
		fadeOutSources.Add(aSource);
	}
	
	public void StopAllSfx(){		
		// The fade list is cleared first so that Update does not later free sources that are
		// reclaimed here.
		fadeOutSources.Clear();		
		foreach(AudioSource source in audioSources){
			source.Stop();
			source.clip = null;
		}
		RefreshFreeSources();
	}	
	
	public void StopSfx(SfxPlayType type, Sfx sfx){
		if(sfx == null){ return; }
			
		switch (type) {
			case SfxPlayType.start:
				FreedSource(sfx.startAudioSource);
				sfx.startAudioSource = null;
				break;
			case SfxPlayType.updating:
				FreedSource(sfx.updateAudioSource);
				sfx.updateAudioSource = null;
				break;
			case SfxPlayType.destroy:
				FreedSource(sfx.destroyAudioSource);
				sfx.destroyAudioSource = null;
				break;
			case SfxPlayType.all:
				FreedSource(sfx.startAudioSource);
				sfx.startAudioSource = null;
				FreedSource(sfx.updateAudioSource);
				sfx.updateAudioSource = null;
				FreedSource(sfx.destroyAudioSource);
				sfx.destroyAudioSource = null;
				break;
		}
		
		// The Sfx stays tracked while any of its three slots still holds a source.
		if(sfx.startAudioSource == null && sfx.updateAudioSource == null &&
			sfx.destroyAudioSource == null
		){
			activeSfxs.Remove(sfx);
		}

	}

}

/*
 * Tints a spawn point's meshes with a given colour, optionally spawning an effect in that colour,
 * then eases the tint back to defaultColor after colorFadeTime seconds. ColorMeshes moves the
 * state from idle to active, a timeout moves it from active to fadingOut, and it returns to idle
 * once the colour matches the default.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour {

	SpawnPointState state;
	enum SpawnPointState{
		idle,
		active,
		fadingOut
	};

	public Color  defaultColor = Color.white;
	public float colorFadeTime = 5;
	public MeshRenderer[] toColorMeshes;
	private float nextColorFadeTime;
	private Color lastSetColor;
	
	public GameObject xtraSpawnObj;
	
	void Start () {
		foreach(MeshRenderer mesh in toColorMeshes){
			if(mesh == null){ continue; }
			if(mesh.sharedMaterial == null){ continue; }
			// Each spawn point gets its own material copy so tinting one does not recolour every
			// object sharing the material; the shared one is read, so no second copy is made.
			mesh.material = Instantiate(mesh.sharedMaterial) as Material;
			mesh.sharedMaterial.color = defaultColor;
		}			
	}
	
	void Update () {
	
		if(state == SpawnPointState.idle){ return; }
		
		switch (state) {
		case SpawnPointState.idle:
			//do nothing
			break;
		case SpawnPointState.active:
			if(Time.time > nextColorFadeTime){
				state = SpawnPointState.fadingOut;
			}
			break;
		case SpawnPointState.fadingOut:
			if(lastSetColor == defaultColor){
				state = SpawnPointState.idle;
				break;
			}
		
			// Lerping from the last colour by a frame-based fraction closes a share of the
			// remaining gap each frame, so the colour approaches the default gradually rather than
			// at a constant rate.
			ColorMeshes(Color.Lerp(lastSetColor, defaultColor, Time.deltaTime * 2));
			// ColorMeshes sets the state to active, so without this line the fade would pause for
			// another colorFadeTime.
			state = SpawnPointState.fadingOut;
			break;
		}
	
		
	}
	
	public void ColorMeshes(Color color, bool respawning = false){
		lastSetColor = color;
		foreach(MeshRenderer mesh in toColorMeshes){
			if(mesh == null){ continue; }
			if(mesh.material == null){ continue; }
			mesh.material.color = color;
			nextColorFadeTime = Time.time + colorFadeTime;
		}
		
		if(respawning && xtraSpawnObj != null){
			GameObject xtraSpawn = Instantiate(xtraSpawnObj, transform.position, xtraSpawnObj.transform.rotation) as GameObject;
			if(xtraSpawn.particleSystem != null){
				xtraSpawn.particleSystem.startColor = color;
				xtraSpawn.particleSystem.Play(true);
			}
		}
		 
		state = SpawnPointState.active;		
	}
}

/*
 * Keeps a fixed pool of inactive clones of one prefab, created by Init, and hands out the first
 * inactive one; a clone goes back to the pool simply by being deactivated.
 */
using UnityEngine;


[System.Serializable]
public class ProjectileCacheGroup {
	public GameObject originalObj;		
	private GameObject[] projectiles;	
	
	public void Init (GameObject objToInstance, int count){
		if(objToInstance == null){ return; }		

		
		originalObj = objToInstance;
		projectiles = new GameObject[count];
		
		for(int i = 0; i < count; i++){			
			projectiles[i] = UnityEngine.Object.Instantiate(objToInstance) as GameObject;
			projectiles[i].SetActive(false);
			Projectile projCS = projectiles[i].GetComponent<Projectile>();
			if(projCS != null){
				projCS.sfxs = projectiles[i].gameObject.GetComponents<Sfx>();
			}
		}

	}
	
	public GameObject GetProjectile (){		
		for(int i = 0; i < projectiles.Length; i++){
			if(projectiles[i] == null){ continue; }
			if(projectiles[i].activeSelf){ continue; }
			
			// Restores the prefab's scale so that scaling applied during an earlier use does not
			// carry over.
			projectiles[i].transform.localScale = originalObj.transform.localScale;		
			return projectiles[i];
		}		
		return null;
	}
	
}

/*
 * Holds inspector settings for one weapon particle effect. Init replaces the particleSystem
 * reference with a clone placed at spawnTrans, so later calls act on the clone. The original
 * values let Weapon restore emission, size and lifetime on each shot.
 */
using System;
using UnityEngine;

[System.Serializable]
public class WeaponParticle {

	public ParticleSystem particleSystem;
	private GameObject particleSystemObj;
	public Transform spawnTrans;
	public bool flipDir;
	public float posOffset;
	public bool whenFiring;
	public float originalEmissionRate;
	public float originalStartSize;
	public float originalStartLifetime;

	public void Init (){
		if(particleSystem == null){ return; }
			
		if(spawnTrans == null){
			Debug.LogWarning("No spawnTrans defined for WeaponParticle");
			return;
		}
		
		particleSystemObj = UnityEngine.Object.Instantiate(particleSystem.gameObject, spawnTrans.position, spawnTrans.rotation) as GameObject;
		// Turns the clone 90 degrees about its own right axis, then moves it posOffset along its
		// new forward before parenting it to spawnTrans.
		particleSystemObj.transform.RotateAround(particleSystemObj.transform.position, particleSystemObj.transform.right, 90);		
		particleSystemObj.transform.position += particleSystemObj.transform.forward * posOffset;			
		particleSystemObj.transform.parent = spawnTrans;	
		if(flipDir){
			// Flips spawnTrans itself after parenting, so the clone turns with it.
			spawnTrans.forward *= -1;
		}				
		particleSystem = particleSystemObj.GetComponent<ParticleSystem>();		
	}
	
	public float GetOriginalEmissionRate(){
		return originalEmissionRate;
	}
	
	public float GetOriginalStartSize(){
		return originalStartSize;
	}
	
	public float GetOriginalStartLifetime(){
		return originalStartLifetime;
	}
	
}

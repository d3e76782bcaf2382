using UnityEngine;

/// <summary>
/// An explosion a projectile spawns where it ends, and the hits it is limited to.
/// </summary>
[System.Serializable]
public class ProjectileExplosion {
	public GameObject obj;
	public bool sceneryOnly;
	public bool playersOnly;
	public bool charactersOnly;
	public bool aliveCharactersOnly;
	public float chanceOfExplosion = 100;
}

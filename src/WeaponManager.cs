/*
 * Builds per-level projectile pools for the listed weapons and for each boss's first weapon, finds
 * weapons by type, and hands out or takes back pooled projectiles. OnNewLevelLoad must run after
 * the scene control exists, because pool sizes depend on its character count. GetProjectile
 * matches a pool by prefab reference, and ReleaseProjectile explodes, stops and deactivates a
 * projectile.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponManager : Manager {
	public List<Weapon> weapons;

	public Texture2D ammoBar;

	public int			numCachedProjectiles = 10;

	List<ProjectileCacheGroup>	projectileCacheGroups = new List<ProjectileCacheGroup>();

	public override void OnNewLevelLoad () {
		if( Managers.gameManager.sceneControl == null ) {
			Debug.LogWarning( "Trying to create projectile caches BEFORE scene loaded!" );
			return;
		}

		// Drops the previous level's groups so that repeated loads don't pile up duplicate groups.
		projectileCacheGroups.Clear();

		foreach(Weapon w in weapons) {
			if (w == null) continue;

			if (w.projectilePrefab == null) continue;
			if (w.projectilePrefab.gameObject == null) continue;

			ProjectileCacheGroup	newPCG = new ProjectileCacheGroup();
			// Each weapon's pool is sized per character; for example, 10 cached projectiles with 4
			// characters gives 40.
			newPCG.Init( w.projectilePrefab.gameObject, (w.numCachedProjectiles * Managers.gameManager.sceneControl.characters.Count) );
			projectileCacheGroups.Add( newPCG );
		}

		foreach( Character bossChar in Managers.gameManager.sceneControl.bossCharacters ) {
			if (bossChar.weapons.Count == 0) continue;
			Weapon bossWeapon = bossChar.weapons[0];

			if (bossWeapon == null) continue;

			if (bossWeapon.projectilePrefab == null) continue;
			if (bossWeapon.projectilePrefab.gameObject == null) continue;

			ProjectileCacheGroup	newPCG = new ProjectileCacheGroup();
			// Boss pools are not multiplied by the character count.
			newPCG.Init( bossWeapon.projectilePrefab.gameObject, (bossWeapon.numCachedProjectiles) );
			projectileCacheGroups.Add( newPCG );
		}
	}
				
	public Weapon GetWeapon( WeaponType type )
	{
		if( weapons == null )
			return null;
		if( weapons.Count < 1 )
			return null;

		foreach( Weapon wep in weapons ) {
			if( wep == null )
				continue;
			if( wep.type == type ) {
				return wep;
			}
		}

		return null;
	}

	public WeaponType GetRandomType()
	{
		System.Array types = System.Enum.GetValues(typeof(WeaponType));
		// Integer Random.Range excludes the max, so any enum index from 0 to Length-1 can be
		// picked.
		int randomIndex = Random.Range(0, (types.Length));
		return (WeaponType)types.GetValue(randomIndex);
	}

	public GameObject GetProjectile( GameObject objType )
	{
		foreach (ProjectileCacheGroup pcg in projectileCacheGroups) {
			if (pcg.originalObj != objType)
				continue;

			// If the prefab's own particle system still has particles, it is stopped instead and
			// matching goes on to later groups, so the call can end with null.
			if (pcg.originalObj.particleSystem != null && pcg.originalObj.particleSystem.particleCount > 0) {
				pcg.originalObj.particleSystem.Stop();
			} else {
				return pcg.GetProjectile();
			}
		}

		return null;
	}
	
	public void ReleaseProjectile( Projectile projectile )
	{
		// Only an active projectile explodes at its position; an inactive one is just cleaned up.
		if (projectile.gameObject.activeInHierarchy)
			projectile.DoExplosion ( null, projectile.transform.position, Vector3.up );

		foreach( Sfx fx in projectile.sfxs ) {
			fx.Finish(true);
			fx.Destroying();
		}

		if (projectile.particleSystem) {
			projectile.particleSystem.Stop(true);
			projectile.particleSystem.Clear(true);
		}

		projectile.gameObject.SetActive( false );
	}
}

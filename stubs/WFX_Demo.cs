// Stands in for the effects pack's demo script: spawns its particle prefab.
using UnityEngine;

public class WFX_Demo : MonoBehaviour
{
	public GameObject particle;

	public GameObject spawnParticle()
	{
		GameObject obj = (GameObject)Instantiate(particle);
		obj.SetActive(true);
		return obj;
	}
}

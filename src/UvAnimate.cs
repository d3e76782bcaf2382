/*
 * Scrolls a material's main texture offset at speedU and speedV units per second on the enabled
 * axes, starting from zero.
 */
using UnityEngine;

public class UvAnimate : MonoBehaviour {

	public Material mat;
	public float speedU = 1f;
	public bool animateU = true;
	public float speedV = 1f;
	public bool animateV = false;
	
	void Start () {
		if(mat != null){
			mat.mainTextureOffset = Vector2.zero;
		}
	}
	
	void Update () {
		if(mat == null){ return; }
		
		Vector2 offset = mat.mainTextureOffset;		
		
		if(animateU){
			offset.x += Time.deltaTime * speedU;
		}
		
		if(animateV){
			offset.y += Time.deltaTime * speedV;
		}
		
		mat.mainTextureOffset = offset;
		
	}
}

/*
 * Scrolls the _FlowTexture offset of a material at speedU and speedV units per second on the
 * enabled axes, after Start resets it to zero.
 */
using UnityEngine;

public class UvAnimateFlow : MonoBehaviour 
{
	public Material mat;
	public float speedU = 1f;
	public bool animateU = true;
	public float speedV = 1f;
	public bool animateV = false;
	
	void Start () {
		if(mat != null){
			mat.SetTextureOffset("_FlowTexture", Vector2.zero);
		}
	}
	
	void Update () {
		if(mat == null){ return; }
		
		Vector2 offset = mat.GetTextureOffset("_FlowTexture");
		
		
		if(animateU){
			offset.x += Time.deltaTime * speedU;
		}
		
		if(animateV){
			offset.y += Time.deltaTime * speedV;
		}
		
		mat.SetTextureOffset("_FlowTexture", offset);
	}
}

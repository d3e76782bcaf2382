using UnityEngine;

public class RimWidthPulse : MonoBehaviour {
	
	public float speed=1.0f;
	public Vector2 minMax; 
	
	private Material mat;
	
	// Use this for initialization
	void Start () {
		mat = renderer.material;
		
		if(mat==null) {
			enabled = false;
			return;
		}
		
		if(!mat.HasProperty("_RimWidth")) {
			enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Swings between minMax.x and minMax.x+minMax.y. For example, (0.2, 1) gives 0.2 to 1.2.
		mat.SetFloat("_RimWidth", Mathf.PingPong(Time.time*speed,minMax.y) + minMax.x);
	}
}

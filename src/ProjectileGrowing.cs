using UnityEngine;

public class ProjectileGrowing : MonoBehaviour {
	public float speed=1.0f;
	private Vector3 startScale;
	private float startTime;
	
	// Use this for initialization
	void Start () {
		startScale = transform.localScale;
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		// Scale starts at zero and grows linearly. Speed 1 doubles it after 2 seconds.
		transform.localScale = startScale*((Time.time-startTime)*speed);
	}
}

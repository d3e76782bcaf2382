/*
 * Rotates its object about each enabled axis at the given speed in degrees per second; a ySpeed of
 * 90 gives a quarter turn each second.
 */
using UnityEngine;

public class SpinObject : MonoBehaviour {
	
	private Transform trans;
	public float xSpeed = 1;
	public bool xAxis;
	public bool yAxis = true;
	public float ySpeed = 1;
	public float zSpeed = 1;
	public bool zAxis;	
	
	private Vector3 eulers;
	
	void  Update (){
		
		if(trans == null){
			trans = transform;
			eulers = trans.eulerAngles;
		}
		
		if(xAxis){
			eulers.x += xSpeed * Time.deltaTime;
		}
		
		if(yAxis){
			eulers.y += ySpeed * Time.deltaTime;
		}
		
		if(zAxis){
			eulers.z += zSpeed * Time.deltaTime;
		}
		
		trans.eulerAngles = eulers;
		
	}
	
}

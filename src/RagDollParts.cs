using UnityEngine;

/// <summary>
/// One rag-doll body part; Reset puts back the local pose that Init remembered.
/// </summary>
[System.Serializable]
public class RagDollParts {
	public GameObject obj;
	Vector3 localPosition;
	Quaternion localRotation;
	Vector3 localScale;

	public void Init(){
		if(obj == null) return;
		localPosition = obj.transform.localPosition;
		localRotation = obj.transform.localRotation;
		localScale = obj.transform.localScale;
	}

	public void Reset(){
		if(obj == null) return;
		obj.transform.localPosition = localPosition;
		obj.transform.localRotation = localRotation;
		obj.transform.localScale = localScale;
	}
}

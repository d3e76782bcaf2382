using UnityEngine;
using System.Collections.Generic;

//##-- ControllerMapper --##
[System.Serializable]
public class ControllerMapperOuyaButtons 
{
	public string name;
	public GameObject OuyaButtonObj;
	public List<ControllerMapperInputButtons> attachedInputs;

	/// <summary>
	/// These flags limit which kinds of input can be attached to this button: buttons, axes, or
	/// both.
	/// </summary>
	public bool allowButtonsMapping = true;
	public bool allowAxisMapping = true;
}
[System.Serializable]
public class ControllerMapperInputButtons 
{
	public int id;
	public GameObject buttonObj;
	public GameObject axisObj;
	public GameObject axisInvertObj;

	[HideInInspector]
	public Vector3 originalAxisObjScale;
}

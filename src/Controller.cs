using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One gamepad, local or networked, read through its saved mapping onto the OUYA layout.
/// </summary>
[System.Serializable]
public class Controller {
	public string name;
	public int controllerId;
	public string uid;
	public bool networked;
	public string ip;
	public bool active;

	public bool fire;
	public bool jump;
	public bool menu;
	public bool ouya_U;
	public bool ouya_Y;
	public Vector2 stick1;
	public Vector2 stick2;
	public Vector2 dpad;

	public float stick1DeadZone = 0.25f;
	public float stick2DeadZone = 0.25f;
	public float dpadDeadZone = 0.25f;

	public bool waitForFireOff;
	public bool waitForJumpOff;
	bool waitForAllButtonsOff;
	bool lastFire;

	ControllerMapper.JsonExportMap map;

	/// <summary>
	/// Finds this pad's mapping. A pad without one still initialises, so that it can be sent to
	/// the mapper; a networked controller needs none.
	/// </summary>
	public bool Init(){
		map = null;
		if(networked) return true;
		if(string.IsNullOrEmpty(name)) return false;
		List<ControllerMapper.JsonExportMap> maps = Managers.controllerManager.CheckForControllerMappings(name, uid);
		if(maps.Count > 0) map = maps[0];
		return true;
	}

	public void Update(){
		if(!networked && map != null) ReadMapping();

		bool pressedFire = fire;

		if(waitForAllButtonsOff){
			if(fire || jump || menu || ouya_U || ouya_Y){
				fire = jump = menu = ouya_U = ouya_Y = false;
			}else{
				waitForAllButtonsOff = false;
			}
		}
		// A networked pad's fire wait is ended by its fireOff message.
		if(waitForFireOff && !networked){
			if(fire) fire = false;
			else waitForFireOff = false;
		}
		if(waitForJumpOff){
			if(jump) jump = false;
			else waitForJumpOff = false;
		}

		// An inactive pad joins with a press of fire in the menu or in a game; that press does
		// nothing else.
		if(!active && pressedFire && !lastFire && (Managers.gameManager.state == GameState.menu || Managers.gameManager.state == GameState.game)){
			Managers.controllerManager.ActivateController(this);
			WaitForFireOff();
		}
		lastFire = pressedFire;
	}

	void ReadMapping(){
		fire = jump = menu = ouya_U = ouya_Y = false;
		stick1 = stick2 = dpad = Vector2.zero;
		foreach(ControllerMapper.JsonExportButton button in map.buttons){
			switch(button.name){
			case "O": fire = IsPressed(button); break;
			case "A": jump = IsPressed(button); break;
			case "U": ouya_U = IsPressed(button); break;
			case "Y": ouya_Y = IsPressed(button); break;
			case "Menu": menu = IsPressed(button); break;
			case "Left Stick X": stick1.x = ReadAxis(button); break;
			case "Left Stick Y": stick1.y = ReadAxis(button); break;
			case "Right Stick X": stick2.x = ReadAxis(button); break;
			case "Right Stick Y": stick2.y = ReadAxis(button); break;
			case "DPad X": dpad.x = ReadAxis(button); break;
			case "DPad Y": dpad.y = ReadAxis(button); break;
			}
		}
	}

	/// <summary>
	/// Pressed when a mapped button is held or a mapped axis is past half way.
	/// </summary>
	bool IsPressed(ControllerMapper.JsonExportButton button){
		foreach(int id in button.buttonIds){
			if(Input.GetKey(Helper.GetJoystickKeyCode(controllerId, id))) return true;
		}
		return ReadAxis(button) > 0.5f;
	}

	/// <summary>
	/// The mapped axis furthest from rest, negated when inverted.
	/// </summary>
	float ReadAxis(ControllerMapper.JsonExportButton button){
		float value = 0;
		foreach(ControllerMapper.JsonExportAxis axis in button.axisIds){
			float axisValue = Input.GetAxis("Joy" + (controllerId + 1) + " Axis " + axis.id);
			if(axis.inverted) axisValue = -axisValue;
			if(Mathf.Abs(axisValue) > Mathf.Abs(value)) value = axisValue;
		}
		return value;
	}

	public void WaitForFireOff(){
		waitForFireOff = true;
		fire = false;
	}

	public void WaitForJumpOff(){
		waitForJumpOff = true;
		jump = false;
	}

	public void WaitForAllButtonsOff(){
		WaitForFireOff();
		WaitForJumpOff();
		waitForAllButtonsOff = true;
		menu = ouya_U = ouya_Y = false;
	}
}

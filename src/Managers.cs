/*
 * Holds one static reference per manager type so any manager can reach the others. Each Manager
 * registers in Awake; once the required set is filled, Awake2 runs on every registered manager,
 * and a later registration runs only its own Awake2.
 */
using UnityEngine;
using System.Collections.Generic;

// The Managers class is created, so each Manager has static access to all others.

public static class Managers
{
	public static OUYAManager ouyaManager;
	public static GameManager gameManager;
	public static AIManager aiManager;
	public static LogManager logManager;
	public static ControllerManager controllerManager;
	public static MainMenuManager menuManager;
	public static PlayerManager playerManager;
	public static WeaponManager weaponManager;
	public static GameTypeController gameTypeController;
	public static SfxManager sfxManager;
	public static AnalyticsManager analyticsManager;

	/// <summary>
	/// All registered managers in registration order, used for Awake2, MessageAll and
	/// TriggerOnNewLevelLoad.
	/// </summary>
	public static List<Manager> managers = new List<Manager>();

	/// <summary>
	/// Set by CheckAllSet; analyticsManager is not among its checks, so this can become true before
	/// that manager registers.
	/// </summary>
	public static bool allReady = false;

	public static void RegisterManager(Manager manager)
	{
		if (manager == null)
		{
			Debug.LogWarning("Null manager passed!");
			return;
		}
		managers.Add(manager);
		// Matched on the type's name, so a subclass name falls to the default warning while still
		// being added to the list.
		string managerType = manager.GetType().ToString();
		switch (managerType)
		{
			case "OUYAManager":
				ouyaManager = manager as OUYAManager;
				break;
			case "GameManager":
				gameManager = manager as GameManager;
				break;
			case "AIManager":
				aiManager = manager as AIManager;
				break;
			case "LogManager":
				logManager = manager as LogManager;
				break;
			case "ControllerManager":
				controllerManager = manager as ControllerManager;
				// Controllers are checked as soon as the ControllerManager registers, before
				// Awake2 runs.
				controllerManager.CheckPreInstalledControllers();
				break;
			case "MainMenuManager":
				menuManager = manager as MainMenuManager;
				break;
			case "PlayerManager":
				playerManager = manager as PlayerManager;
				break;
			case "WeaponManager":
				weaponManager = manager as WeaponManager;
				break;
			case "GameTypeController":
				gameTypeController = manager as GameTypeController;
				break;
			case "SfxManager":
				sfxManager = manager as SfxManager;
				break;
			case "AnalyticsManager":
				analyticsManager = manager as AnalyticsManager;
				break;
			default:
				Debug.LogWarning("Unknown manager type: " + managerType);
				break;
		}

		// Awake2 runs for every manager once a registration completes the set; a manager
		// registering afterwards runs only its own.
		if (allReady == true)
		{
			manager.Awake2();
		}
		else if (CheckAllSet() == true)
		{
			RunAllAwake2s();
		}
	}

	public static void MessageAll(string message)
	{
		foreach (Manager manager in managers)
		{
			manager.Message(message);
		}
	}
	
	public static void TriggerOnNewLevelLoad()
	{
		foreach (Manager manager in managers)
		{
			manager.OnNewLevelLoad();
		}
	}

	/// <summary>
	/// Clears allReady, returns false at the first null field, and sets allReady only when all
	/// checked fields are set.
	/// </summary>
	public static bool CheckAllSet()
	{
		allReady = false;
		if (ouyaManager == null)
		{
			return false;
		}
		if (gameManager == null)
		{
			return false;
		}
		if (aiManager == null)
		{
			return false;
		}
		if (logManager == null)
		{
			return false;
		}
		if (controllerManager == null)
		{
			return false;
		}
		if (menuManager == null)
		{
			return false;
		}
		if (playerManager == null)
		{
			return false;
		}
		if (weaponManager == null)
		{
			return false;
		}
		if (gameTypeController == null)
		{
			return false;
		}
		if (sfxManager == null)
		{
			return false;
		}

		allReady = true;
		return true;
	}

	/// <summary>
	/// Runs in registration order, so a manager's Awake2 can read any static field but not depend
	/// on another Awake2 having run first.
	/// </summary>
	public static void RunAllAwake2s()
	{
		foreach (Manager manager in managers)
		{
			manager.Awake2();
		}
	}
}

using UnityEngine;

// Base class for all managers; registers itself with Managers on Awake.

public class Manager : MonoBehaviour
{
	/// <summary>
	/// Only enabled components register; a disabled manager stays out of the registry.
	/// </summary>
	void Awake()
	{
		if (enabled == true)
		{
			Managers.RegisterManager(this);
		}
	}

	public virtual void Awake2()
	{
	}

	public virtual void OnNewLevelLoad()
	{
	}

	public void Message(string message)
	{
	}
}

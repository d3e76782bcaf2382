/*
 * Holds display states for a scoreboard text mesh and applies them each frame; only blink has an
 * effect, toggling the text's object on and off.
 */
using UnityEngine;

public class Scoreboard : MonoBehaviour
{
	public int maxChars = 30;
	public GameObject scoreboardObj;
	public TextMesh scoreboardText;
	public float blinkSpeed = 0.1f;
	public System.Collections.Generic.List<ScoreboardState> states;
	float nextBlinkToggleTime;
	
	// Use this for initialization
	void Start ()
	{
		// Empties any states set in the inspector.
		states = new System.Collections.Generic.List<ScoreboardState>();
	}

	public void SetText(string text)
	{
		if (scoreboardText == null) return;
		scoreboardText.text = text;
	}

	/// <summary>
	/// Ignores a state already present, so each added state is held once and one RemoveState call
	/// clears it.
	/// </summary>
	public void AddState(ScoreboardState state)
	{
		foreach (ScoreboardState s in states)
		{
			if (s == state) return;
		}
		states.Add(state);
	}

	public void RemoveState(ScoreboardState state)
	{
		states.Remove(state);
		// A blink that ends in its hidden phase shows the text again.
		if (state == ScoreboardState.blink && scoreboardText != null) scoreboardText.gameObject.SetActive(true);
	}

	public void RemoveAllStates()
	{
		states.Clear();
		if (scoreboardText != null) scoreboardText.gameObject.SetActive(true);
	}
	
	// Update is called once per frame
	void Update ()
	{
		foreach (ScoreboardState s in states)
		{
			switch (s)
			{
				case ScoreboardState.blink:
					if (scoreboardText != null && Time.time > nextBlinkToggleTime)
					{
						scoreboardText.gameObject.SetActive(!scoreboardText.gameObject.activeInHierarchy);
						// With blinkSpeed 0.1 the text flips about every 0.1 s, so a full
						// hidden-and-shown cycle takes about 0.2 s.
						nextBlinkToggleTime = Time.time + blinkSpeed;
					}
					break;
				default:
					break;
			}
		}
	}
}

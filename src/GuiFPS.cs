using UnityEngine;

/// <summary>
/// Show fps
/// </summary>
public class GuiFPS : MonoBehaviour {
	private string guiTxt = string.Empty;
	public Color textColor = Color.white;
	public Vector2 pos;
	public float updateInterval = 0.5F;
	
	private float accum; // FPS accumulated over the interval
	private int frames; // Frames drawn over the interval
	private float timeLeft; // Left time for current interval
	private Rect guiRect;
	
	private void Start () {
		timeLeft = updateInterval;
		guiRect = new Rect(pos.x, pos.y, 100, 40);
	}

	private void Update () {
		timeLeft -= Time.deltaTime;
		// Sums instantaneous rates scaled by timeScale, so slow motion lowers the shown value.
		accum += Time.timeScale / Time.deltaTime;
		frames++;

		// Interval ended - update GUI text and start new interval
		if( timeLeft <= 0.0 ){
			// Shows the mean rate over the interval, e.g. 30 frames summing 1800 gives 60.00 fps.
			guiTxt = (accum / frames).ToString("f2") + " fps";
			timeLeft = updateInterval;
			accum = 0.0F;
			frames = 0;
		}
	}
	
	private void OnGUI () {
		GUI.color = textColor;
		Rect shiftRect = guiRect;
		
		float off = (1f-Managers.gameManager.overscan/100f) * 0.5f;
		shiftRect.x += off * Screen.width;
		shiftRect.y += off * Screen.height;
		GUI.Label(shiftRect, guiTxt);
	}
}

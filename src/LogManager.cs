/*
 * Keeps every Unity log message in one string and shows it in an on-screen scroll view. Once
 * Awake2 registers HandleLog, each message passes through Print. The d key or the Log button
 * toggles showLog, and OnGUI draws the button and the panel only while the mouse is at the right
 * edge.
 */
using UnityEngine;

public class LogManager : Manager {
	public bool disableLog;
	public bool showLog;
	private string logTxt = "LogManager started...\n";
	public int maximumLogLength = 1000;
	#region GUI
	public bool useGuiInfo = true;
	public float statsToggleTime = 0.5F;
	private float nextToggleTime;
	public Color textColor = Color.black;
	/// <summary>
	/// Set each OnGUI from the screen size: the log panel is drawn only while the mouse is in the
	/// rightmost sixteenth of the screen, e.g. x &gt;= 1200 on a 1280-wide screen.
	/// </summary>
	private float mouseMenuX;
	/// <summary>
	/// Starts scrolled to the end, so the view opens on the newest lines.
	/// </summary>
	private Vector2 scrollPosition = new Vector2(0,Mathf.Infinity);
	#endregion
	public void Print(string str)
	{
		logTxt += str + "\n";
	}
	void HandleLog (string logString, string stackTrace, LogType type)
	{
		Print (logString);
	}
	public override void Awake2(){
		Application.RegisterLogCallback(HandleLog);
	}
	void Update () {
		if (disableLog)
		{
			this.gameObject.SetActive(false);
			return;
		}
		if (Input.GetKeyDown("d"))
		{
			if (showLog)
			{
				showLog = false;			
			}
			else
			{
				showLog = true;
			}				  
		}
	}
	void OnGUI()
	{	
		mouseMenuX = Screen.width - Screen.width / 16f;
		if (Input.mousePosition.x < mouseMenuX){
			return;
		}
		// The whole log is replaced by a notice, not trimmed: with the limit at 1000, a
		// 1001-character log is wiped.
		if (logTxt.Length > maximumLogLength)
		{
			logTxt = "MAXIMUM LOG LENGTH REACHED. RESET.\n";	
		}
		if (GUI.Button(new Rect(Screen.width - 100, 0, 100, 40), "Log"))
		{
			// Debounces the button: with statsToggleTime at 0.5, a second click within half a
			// second is ignored.
			if (Time.time > nextToggleTime)
			{
				if (showLog)
				{
					showLog = false;	
					
				}
				else
				{
					showLog = true;	
				}
				nextToggleTime = Time.time + statsToggleTime;
			}										  
		}
		if (showLog)
		{     					
	      	GUI.color = Color.black;			
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, false, false, GUILayout.MaxHeight(Screen.height - 40), GUILayout.ExpandHeight(false), GUILayout.Width(Screen.width + 100));
	      	GUI.color = textColor;
			GUILayout.Label(logTxt, GUILayout.ExpandHeight(true));			
			GUILayout.EndScrollView();
		}
	}
}

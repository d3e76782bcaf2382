using UnityEngine;

/// <summary>
/// Reports game events. There is no analytics service here, so each event goes to the log.
/// </summary>
public class AnalyticsManager : Manager {
	public void StartLevelAnalytics(){
		Debug.Log("Analytics: StartLevel " + Application.loadedLevelName);
	}

	public void EndLevelAnalytics(bool quitToMenu, bool restarted, bool quitGame){
		Debug.Log("Analytics: EndLevel " + Application.loadedLevelName + " quitToMenu=" + quitToMenu + " restarted=" + restarted + " quitGame=" + quitGame);
	}

	public void ReportNewControllerMapping(string json){
		Debug.Log("Analytics: NewControllerMapping " + json);
	}
}

using UnityEngine;

/// <summary>
/// The texture SceneControl draws a character's health bar with.
/// </summary>
[System.Serializable]
public class CharacterIcon {
	public Texture2D backgroundTex;

	public void Init(Color color){
		backgroundTex = new Texture2D(1, 1);
		backgroundTex.name = "Health " + Helper.RgbToHtml(color);
		backgroundTex.SetPixel(0, 0, color);
		backgroundTex.Apply();
	}
}

/*
 * These are static helpers with no shared state. GetJoystickKeyCode maps a joystick index from 0
 * to 3 and a button index from 0 to 19 to a Unity KeyCode through nested switches, and every other
 * pair gives KeyCode.None. RgbToHtml turns a Color into a lowercase "#rrggbb" string and drops
 * alpha.
 */
using UnityEngine;

/// <summary>
/// Helper class for commonly used functions
/// </summary>
public static class Helper {

	/// <summary>
	/// Returns a keycode for joystick button, depending on what joystick id
	/// There are 4 joysticks supported at the moment
	/// </summary>
	/// <param name="joystickId">joystick id</param>
	/// <param name="buttonId">button id from that joystick you want</param>
	public static KeyCode GetJoystickKeyCode(int joystickId, int buttonId){
		// A joystick id outside 0 to 3 matches no case and falls to the KeyCode.None return at the
		// end.
		switch(joystickId){
		case 0:// 350
			// Each joystick block lists buttons 0 to 19 in order, so the result depends only on
			// the two indices.
			switch(buttonId){
			case 0: return KeyCode.Joystick1Button0;
			case 1: return KeyCode.Joystick1Button1;
			case 2: return KeyCode.Joystick1Button2;
			case 3: return KeyCode.Joystick1Button3;
			case 4: return KeyCode.Joystick1Button4;
			case 5: return KeyCode.Joystick1Button5;
			case 6: return KeyCode.Joystick1Button6;
			case 7: return KeyCode.Joystick1Button7;
			case 8: return KeyCode.Joystick1Button8;
			case 9: return KeyCode.Joystick1Button9;
			case 10: return KeyCode.Joystick1Button10;
			case 11: return KeyCode.Joystick1Button11;
			case 12: return KeyCode.Joystick1Button12;
			case 13: return KeyCode.Joystick1Button13;
			case 14: return KeyCode.Joystick1Button14;
			case 15: return KeyCode.Joystick1Button15;
			case 16: return KeyCode.Joystick1Button16;
			case 17: return KeyCode.Joystick1Button17;
			case 18: return KeyCode.Joystick1Button18;
			case 19: return KeyCode.Joystick1Button19;
			}
			// This break is reached only when buttonId is outside 0 to 19, so for example joystick
			// 0 with button 20 returns KeyCode.None.
			break;	
		case 1:// 370
			switch(buttonId){
			case 0: return KeyCode.Joystick2Button0;
			case 1: return KeyCode.Joystick2Button1;
			case 2: return KeyCode.Joystick2Button2;
			case 3: return KeyCode.Joystick2Button3;
			case 4: return KeyCode.Joystick2Button4;
			case 5: return KeyCode.Joystick2Button5;
			case 6: return KeyCode.Joystick2Button6;
			case 7: return KeyCode.Joystick2Button7;
			case 8: return KeyCode.Joystick2Button8;
			case 9: return KeyCode.Joystick2Button9;
			case 10: return KeyCode.Joystick2Button10;
			case 11: return KeyCode.Joystick2Button11;
			case 12: return KeyCode.Joystick2Button12;
			case 13: return KeyCode.Joystick2Button13;
			case 14: return KeyCode.Joystick2Button14;
			case 15: return KeyCode.Joystick2Button15;
			case 16: return KeyCode.Joystick2Button16;
			case 17: return KeyCode.Joystick2Button17;
			case 18: return KeyCode.Joystick2Button18;
			case 19: return KeyCode.Joystick2Button19;
			}
			break;	
		case 2:// 390
			switch(buttonId){
			case 0: return KeyCode.Joystick3Button0;
			case 1: return KeyCode.Joystick3Button1;
			case 2: return KeyCode.Joystick3Button2;
			case 3: return KeyCode.Joystick3Button3;
			case 4: return KeyCode.Joystick3Button4;
			case 5: return KeyCode.Joystick3Button5;
			case 6: return KeyCode.Joystick3Button6;
			case 7: return KeyCode.Joystick3Button7;
			case 8: return KeyCode.Joystick3Button8;
			case 9: return KeyCode.Joystick3Button9;
			case 10: return KeyCode.Joystick3Button10;
			case 11: return KeyCode.Joystick3Button11;
			case 12: return KeyCode.Joystick3Button12;
			case 13: return KeyCode.Joystick3Button13;
			case 14: return KeyCode.Joystick3Button14;
			case 15: return KeyCode.Joystick3Button15;
			case 16: return KeyCode.Joystick3Button16;
			case 17: return KeyCode.Joystick3Button17;
			case 18: return KeyCode.Joystick3Button18;
			case 19: return KeyCode.Joystick3Button19;
			}
			break;	
		case 3:// 410
			switch(buttonId){
			case 0: return KeyCode.Joystick4Button0;
			case 1: return KeyCode.Joystick4Button1;
			case 2: return KeyCode.Joystick4Button2;
			case 3: return KeyCode.Joystick4Button3;
			case 4: return KeyCode.Joystick4Button4;
			case 5: return KeyCode.Joystick4Button5;
			case 6: return KeyCode.Joystick4Button6;
			case 7: return KeyCode.Joystick4Button7;
			case 8: return KeyCode.Joystick4Button8;
			case 9: return KeyCode.Joystick4Button9;
			case 10: return KeyCode.Joystick4Button10;
			case 11: return KeyCode.Joystick4Button11;
			case 12: return KeyCode.Joystick4Button12;
			case 13: return KeyCode.Joystick4Button13;
			case 14: return KeyCode.Joystick4Button14;
			case 15: return KeyCode.Joystick4Button15;
			case 16: return KeyCode.Joystick4Button16;
			case 17: return KeyCode.Joystick4Button17;
			case 18: return KeyCode.Joystick4Button18;
			case 19: return KeyCode.Joystick4Button19;
			}
			break;				
		}
		// KeyCode.None is the single fallback for every unmatched pair, so callers can test for it
		// to detect an unsupported joystick or button.
		return KeyCode.None;
	}
	
	/// <summary>
	/// Converts RGB to html color code.
	/// Example: RgbToHtml(new Color32(255, 255, 255, 255)) = "#ffffff";
	/// </summary>
	/// <param name="color">The color value</param>
	public static string RgbToHtml(Color color){
		// Each channel is scaled from 0 to 1 up to 0 to 255, rounded, and written as two uppercase
		// hex digits, and ToLower then lowercases the whole string. For example, r = 0.5 gives
		// 127.5, Mathf.Round gives 128, and that becomes "80". Channels are not clamped, so r =
		// 1.2 gives 306 and the three digits "132".
		return string.Format("#{0:X2}{1:X2}{2:X2}",
		(int) Mathf.Round(color.r*255.0F), 
		(int) Mathf.Round(color.g*255.0F), 
		(int) Mathf.Round(color.b*255.0F)).ToLower();
	}
}

/*
 * Holds serializable menu data and a per-player selector that turns controller input into menu
 * navigation. PlayerSelector.ManualUpdate reads the given player's controller, ignores it until
 * nextInputTime, and branches on the menu manager's shared state. In character choice, each
 * selector cycles characters, locks a pick with fire or gives its slot to the AI with jump. In
 * game-type and level choice, only the level chooser's selector moves between those steps, ending
 * by launching the level. Y and U leave for the controller-mapper and options scenes.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MenuButton
{
	public string name;
	public GameObject buttonBG;
	public TextMesh testMesh;
	public MenuButtonAction action;	    
}
[System.Serializable]
public class Menu
{
	public GameObject menuRootObj;
	public int currentButtonId;
	public MenuButton[] menuButtons;
	public TextMesh playerName;	
}
[System.Serializable]
public class Level
{
	public string levelName;
	public string filename;	
	public Material mat;
}
[System.Serializable]
public class PlayerSelector
{
	public SelectorState state;	
	public GameObject characterObj;	
	public int characterObjId;	
	public GameObject bgObj;	
	public Transform characterPos;	
	public Transform healthBar;	
	public Transform speedBar;	
	public Transform weightBar;
	public TextMesh controllerText;	
	public TextMesh nameText;	
	public ParticleSystem playerSelectParticles;
	/// <summary>
	/// Time.time before which ManualUpdate ignores all input. SetNextInputTime pushes it
	/// delayInputTime ahead after each accepted action, so with 0.25 a held stick steps once every
	/// quarter second.
	/// </summary>
	private float nextInputTime;
	public float delayInputTime = 0.25f;
	public void ManualUpdate(Player player)
	{
		Controller controller = player.GetController();
		if (controller == null){
			return;
		}
		if (!controller.active){
			return;
		}
		if (Time.time < nextInputTime){
			return;
		}
		// Y and U only work while the game manager is in the menu state. The new state is set
		// before the scene loads, and the menu is hidden.
		if (controller.ouya_Y && !controller.waitForJumpOff && Managers.gameManager.state == GameState.menu){
			Managers.gameManager.state = GameState.controllerMapperEditor;
			Application.LoadLevel("ControllerMapperEditor 01");
			Managers.menuManager.Hide(false);
			controller.WaitForAllButtonsOff();
			return;
		}
		if (controller.ouya_U && Managers.gameManager.state == GameState.menu){
			Managers.gameManager.state = GameState.optionScreen;
			Application.LoadLevel("OptionsScreen");
			Managers.menuManager.Hide(false);
			controller.WaitForAllButtonsOff();
			return;
		}

		// Character choice runs for every selector; the game-type and level branches below act
		// only for the level chooser's selector.
		if (Managers.menuManager.state == MainMenuState.choosingCharacters)
		{			
			if (state == SelectorState.chooseCharacter)
			{
				if (controller.stick1.x > controller.stick1DeadZone
				|| controller.dpad.x > controller.dpadDeadZone
				|| controller.stick2.x > controller.stick2DeadZone)
				{					
					int characterCount = Managers.menuManager.characterObjs.Length;
					// Right steps to the previous character. Adding characterCount keeps the left
					// operand of % non-negative, since C# % keeps the sign: with 4 characters, id
					// 0 becomes (0 - 1 + 4) % 4 = 3.
					characterObjId = (characterObjId - 1 + characterCount) % characterCount;
					Object.Destroy(characterObj);
					Managers.menuManager.CreateSelectorCharacterObj(player, characterObjId);					
					SetNextInputTime();
				}
				else if (controller.stick1.x < -controller.stick1DeadZone
					|| controller.dpad.x < -controller.dpadDeadZone
					|| controller.stick2.x < -controller.stick2DeadZone)
				{					
					// Left steps forward and wraps: with 4 characters, id 3 becomes 0.
					characterObjId = (characterObjId + 1) % Managers.menuManager.characterObjs.Length;
					Object.Destroy(characterObj);
					Managers.menuManager.CreateSelectorCharacterObj(player, characterObjId);					
					SetNextInputTime();					
				}
				else
				{
					// Fire and jump are tested separately, so a frame with both pressed runs both
					// blocks.
					if (controller.fire)
					{
						state = SelectorState.lockCharacterSelection;					
						SetNextInputTime();	
						if (bgObj != null && bgObj.renderer != null && bgObj.renderer.material != null)
						{
							// Unity's Color times a float scales alpha too, so (1, 0.8, 0.4, 1)
							// becomes (0.75, 0.6, 0.3, 0.75). The same color goes into _Sc when
							// the shader has that property.
							bgObj.renderer.material.color = bgObj.renderer.material.color * 0.75f;
							if (bgObj.renderer.material.HasProperty("_Sc"))
							{
								bgObj.renderer.material.SetColor("_Sc", bgObj.renderer.material.color);
							}
						}					
						Managers.menuManager.PlayerActivatedController(controller);		
						controller.WaitForJumpOff();
					}
					if (controller.jump)
					{						
						// Jump hands this slot to the AI: the controller is deactivated and
						// detached, the character is recreated, the selector is marked finished
						// and its label reads AI.
						Managers.controllerManager.DeactivateController(controller);
						controller.WaitForAllButtonsOff();
						Object.Destroy(characterObj);
						Managers.menuManager.CreateSelectorCharacterObj(player, characterObjId);
						Managers.menuManager.SetPlayerControllers();
						player.selector.state = SelectorState.finished;	
						if (player.selector.controllerText != null)
						{
							player.selector.controllerText.text = "AI";
						}
						player.SetController(null);
						
						// If the level chooser has no controller or an inactive one, the role
						// passes to the first human player whose controller is present and active.
						// If none qualifies, the chooser stays unchanged.
						bool checkActiveControllers = false;
						if (Managers.menuManager.levelChooser.GetController() == null){
							checkActiveControllers = true;
						}					
						else if (!Managers.menuManager.levelChooser.GetController().active){
							checkActiveControllers = true;	
						}

						if (checkActiveControllers)
						{
							List<Player> humanPlayers = Managers.playerManager.GetHumanPlayers();
							foreach(Player humanPlayer in humanPlayers)
							{
								Controller humanController = humanPlayer.GetController();
								if (humanController == null){
									continue;	
								}						
								else if (!humanController.active){
									continue;	
								}
								Managers.menuManager.SetLevelChooser(humanPlayer);						
								break;
							}
						}						
						Managers.menuManager.gameTypeObj.renderer.material.color = Color.gray;
						Managers.menuManager.levelImageObj.renderer.material.color = Color.gray;
						Managers.menuManager.SetBgFlagColor(player);
						// Uses Unity rich text to show an orange Join on the first selector while
						// any controller exists.
						if (Managers.menuManager.playerSelectors[0].controllerText != null 
							&& Managers.controllerManager.controllers.Count > 0){
							Managers.menuManager.playerSelectors[0].controllerText.text = "<color=orange>Join</color>";	
						}
						SetNextInputTime();
					}
				}
			}
			else if (state == SelectorState.lockCharacterSelection || state == SelectorState.finished)
			{
				// Jump unlocks the choice. Resetting the background to the Character's own color
				// undoes the 0.75 darkening, so characterObj must carry a Character component.
				if (controller.jump)
				{						
					state = SelectorState.chooseCharacter;
					if (bgObj != null && bgObj.renderer != null && bgObj.renderer.material != null)
					{
						bgObj.renderer.material.color = characterObj.GetComponent<Character>().color;
						if (bgObj.renderer.material.HasProperty("_Sc"))
						{
							bgObj.renderer.material.SetColor("_Sc", bgObj.renderer.material.color);
						}
					}
					SetNextInputTime();
					controller.WaitForJumpOff();
				}
				
			}		
		}
		else if (Managers.menuManager.state == MainMenuState.chooseGameType)
		{
			// Selectors other than the level chooser's are marked finished and do nothing else
			// here.
			if (Managers.menuManager.levelChooser.selector != this){
				state = SelectorState.finished;
				return;
			}
			if (state == SelectorState.chooseGameType){					
				Managers.menuManager.levelImageObj.renderer.material.color = Color.gray;
				// Jump goes back to character choice, right and left step the game type id by -1
				// and +1, and fire moves on to level choice.
				if (controller.jump)
				{
					Managers.menuManager.state = MainMenuState.choosingCharacters;
					state = SelectorState.chooseCharacter;
					
					if (bgObj != null && bgObj.renderer != null && bgObj.renderer.material != null)
					{
						bgObj.renderer.material.color = characterObj.GetComponent<Character>().color;
						if (bgObj.renderer.material.HasProperty("_Sc"))
						{
							bgObj.renderer.material.SetColor("_Sc", bgObj.renderer.material.color);
						}
					}
					SetNextInputTime();
					controller.WaitForJumpOff();
				}		
				else if (controller.stick1.x > controller.stick1DeadZone
				         || controller.dpad.x > controller.dpadDeadZone
				         || controller.stick2.x > controller.stick2DeadZone)
				{
					Managers.gameTypeController.SetGameTypeId(Managers.gameTypeController.currentGameTypeId - 1, Managers.menuManager.gameTypeObj);
					SetNextInputTime();						
				}
				else if (controller.stick1.x < -controller.stick1DeadZone
				         || controller.dpad.x < -controller.dpadDeadZone
				         || controller.stick2.x < -controller.stick2DeadZone)
				{
					Managers.gameTypeController.SetGameTypeId(Managers.gameTypeController.currentGameTypeId + 1, Managers.menuManager.gameTypeObj);
					SetNextInputTime();						
				}
				else if (controller.fire)
				{						
					state = SelectorState.chooseLevel;
					Managers.menuManager.state = MainMenuState.chooseLevel;											
					SetNextInputTime();	
					controller.WaitForFireOff();					
				}	
				else {
					// With no input the throttle is not reset, so the next press is read at once.
					return;	
				}
			}			
		}
		else if (Managers.menuManager.state == MainMenuState.chooseLevel)
		{
			if (Managers.menuManager.levelChooser.selector != this){
				state = SelectorState.finished;
				return;
			}
			if (state == SelectorState.chooseLevel){					
				// The level image is white while a level is being picked and gray while the game
				// type is.
				Managers.menuManager.levelImageObj.renderer.material.color = Color.white;
				if (controller.jump)
				{
					Managers.menuManager.state = MainMenuState.chooseGameType;
					state = SelectorState.chooseGameType;
					Managers.menuManager.levelImageObj.renderer.material.color = Color.gray;
					SetNextInputTime();
					controller.WaitForJumpOff();
				}		
				else if (controller.stick1.x > controller.stick1DeadZone
				|| controller.dpad.x > controller.dpadDeadZone
				|| controller.stick2.x > controller.stick2DeadZone)
				{
					// Right and left step the level id by -1 and +1 through SetCurrentLevel.
					Managers.menuManager.SetCurrentLevel(Managers.menuManager.currentLevelId - 1);
					SetNextInputTime();						
				}
				else if (controller.stick1.x < -controller.stick1DeadZone
				|| controller.dpad.x < -controller.dpadDeadZone
				|| controller.stick2.x < -controller.stick2DeadZone)
				{
					Managers.menuManager.SetCurrentLevel(Managers.menuManager.currentLevelId + 1);
					SetNextInputTime();						
				}
				else if (controller.fire)
				{						
					// Fire launches the chosen level and finishes this selector; no input delay is
					// set here.
					Managers.menuManager.LaunchLevel();
					state = SelectorState.finished;
					controller.WaitForFireOff();
				}	
				else {
					return;	
				}
			}			
		}
	}
	
	private void SetNextInputTime()
	{
		nextInputTime = Time.time + delayInputTime;	
	}
}

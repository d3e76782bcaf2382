// The game's shared states and types.

public enum GameState {
	menu,
	// The main menu and the menu are one state: GameManager sets menu, the menu's input tests mainMenu.
	mainMenu = menu,
	inGameMenu,
	game,
	controllerMapping,
	controllerMappingCheck,
	controllerMapperEditor,
	controllerMappingAlert,
	optionScreen,
	loadingLevel,
}

public enum GameTypeState {
	idle,
	running,
	ending,
}

public enum MainMenuState {
	choosingCharacters,
	chooseGameType,
	chooseLevel,
}

public enum SelectorState {
	chooseCharacter,
	lockCharacterSelection,
	chooseGameType,
	chooseLevel,
	finished,
}

public enum MenuButtonAction {
	continueGame,
	goToMenu,
}

public enum ScoreboardState {
	blink,
}

public enum SfxPlayType {
	start,
	updating,
	destroy,
	all,
	both,
}

/// <summary>
/// Bits of Character's BitField; idle forced alone clears the others.
/// </summary>
public enum PlayerState {
	idle,
	running,
	firing,
	jumping,
	turning,
	ragDoll,
	respawning,
	respawnAni,
	bossDead,
}

public enum AiState {
	idle,
	seekingWeapon,
	attacking,
}

public enum WeaponType {
	Flamethrower,
	LightningGun,
}

public enum PickupType {
	scale,
}

public enum PlayerEffectType {
	fire,
	onFire,
}

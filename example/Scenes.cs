/*
 * Builds every scene and prefab of the project in code and registers them with the engine.
 * Register names three layers, reads the bundled controller mappings at once, and hands the engine
 * one asset delegate and five scene delegates. The asset delegate and the GameManager and level
 * scene delegates share one Assets object: BuildPrefabs fills it, and the two scenes read its
 * fields, which stay null until BuildPrefabs has run. The two controller mapper scenes use nothing
 * from it. Small helpers at the end create and parent each object, set its local position, and add
 * renderers, colliders, text and materials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The project's scenes and prefabs, built in code as the engine would load them (placeholder art
/// is blank), and its layers.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Layer numbers used as bit indices. Layer 0 plus Scenery gives the projectile hit mask, 1 |
	/// 256 = 257. Buttons plus BG gives the mapper's click mask, 512 | 1024 = 1536.
	/// </summary>
	public const int Scenery = 8, Buttons = 9, BG = 10;

	/// <summary>
	/// Order sets the mapper layout. Index i goes to column i / 7 and row i % 7, so the first seven
	/// names fill the left column and the other six fill the second. The words "Stick", "DPad" and
	/// "Trigger" in a name choose what it may be mapped to.
	/// </summary>
	public static readonly string[] OuyaButtons = { "O", "A", "U", "Y", "Menu", "Left Stick X", "Left Stick Y",
		"Right Stick X", "Right Stick Y", "DPad X", "DPad Y", "Left Trigger", "Right Trigger" };

	/// <summary>The prefabs and assets of one Register call, shared by its scenes.</summary>
	class Assets
	{
		/// <summary>
		/// Read in Register, outside the asset delegate, so it is filled before any scene runs.
		/// GameManagerScene clones it once per platform.
		/// </summary>
		public TextAsset[] mappings;
		/// <summary>
		/// Blaze at index 0 and Volt at index 1. Player selectors start on index i % 2.
		/// </summary>
		public GameObject[] characters;
		/// <summary>
		/// Only the first two go to the WeaponManager list. The rocket launcher is used only as the
		/// boss's starting weapon.
		/// </summary>
		public Weapon flamethrower, lightningGun, rocketLauncher;
		/// <summary>
		/// Each is a single instance that several scene objects refer to. For example, all four
		/// spawn points get the same spawnEffect.
		/// </summary>
		public GameObject headText, scalePickup, spawnEffect, spawnIndicator;
		/// <summary>
		/// Set on the boss's FireElemental in Boss.
		/// </summary>
		public PlayerEffect onFire;
	}

	/// <summary>
	/// Layer names are set before anything is registered. The scene delegates close over the local
	/// Assets, so they see what BuildPrefabs later puts into it.
	/// </summary>
	public static void Register()
	{
		Engine.SetLayerName(Scenery, "Scenery");
		Engine.SetLayerName(Buttons, "Buttons");
		Engine.SetLayerName(BG, "BG");

		// One instance per call. Calling Register again would give the new delegates their own
		// separate prefabs.
		Assets a = new Assets();
		a.mappings = LoadMappings();
		Engine.LoadAssets(delegate { BuildPrefabs(a); });
		Engine.RegisterScene("00 GameManager", delegate { GameManagerScene(a); });
		Engine.RegisterScene("Level 01", delegate { LevelScene(a); });
		// Passed as method groups because these scenes need no shared assets.
		Engine.RegisterScene("ControllerMapper 01", ControllerMapperScene);
		Engine.RegisterScene("ControllerMapperEditor 01", ControllerMapperEditorScene);
		// No script of the project belongs to it.
		Engine.RegisterScene("OptionsScreen", delegate { });
	}

	/// <summary>
	/// The bundled mappings that src/ ships to the output folder, one TextAsset per file.
	/// </summary>
	static TextAsset[] LoadMappings()
	{
		// If the folder is missing, the result is an empty array rather than null, so the Clone
		// calls in GameManagerScene still work.
		List<TextAsset> assets = new List<TextAsset>();
		string folder = Path.Combine(AppContext.BaseDirectory, "ControllerMappings");
		if (!Directory.Exists(folder)) return assets.ToArray();
		string[] files = Directory.GetFiles(folder);
		// Ordinal sorting gives a fixed order whatever order the file system lists the files in.
		// Uppercase letters sort before lowercase, so "B.txt" comes before "a.txt".
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			TextAsset asset = new TextAsset(File.ReadAllText(file));
			// The asset name drops only the last extension, so "pad.txt" becomes "pad".
			asset.name = Path.GetFileNameWithoutExtension(file);
			assets.Add(asset);
		}
		return assets.ToArray();
	}

	// ---- prefabs ----

	static void BuildPrefabs(Assets a)
	{
		// Hits both default-layer objects (characters) and Scenery (ground and walls). Its value
		// is 257.
		LayerMask hitLayers = (1 << 0) | (1 << Scenery);

		// One explosion prefab is shared by the flame and the rocket through the single onEnd
		// entry created below.
		GameObject explosion = Make("Flame Explosion", null, Vector3.zero);
		// The burst lasts 0.5 s, the same as the area effect's maxTime.
		OneShot(explosion.AddComponent<ParticleSystem>(), 0.5f);
		SphereCollider area = explosion.AddComponent<SphereCollider>();
		area.isTrigger = true;
		area.radius = 1;
		WeaponAreaEffect areaEffect = explosion.AddComponent<WeaponAreaEffect>();
		areaEffect.damage = 20;
		areaEffect.maxTime = 0.5f;
		areaEffect.dontDamageOwner = true;
		explosion.AddComponent<WFX_AutoDestructShuriken>();
		explosion.AddComponent<WFX_Demo_RandomDir>();
		// The same ProjectileExplosion instance goes into both the flame's and the rocket's
		// arrays, so a change to it affects both.
		ProjectileExplosion onEnd = new ProjectileExplosion();
		onEnd.obj = explosion;

		GameObject flameObj = Make("Flame", null, Vector3.zero);
		flameObj.AddComponent<ParticleSystem>();
		Projectile flame = flameObj.AddComponent<Projectile>();
		flame.speed = 8;
		flame.lifeTime = 0.5f;
		flame.damage = 5;
		flame.layerMask = hitLayers;
		// Each flame adds a fire effect that lasts 3 and deals 10, using the argument order of
		// Effect.
		flame.playerEffects = new PlayerEffect[] { Effect("Burning", PlayerEffectType.fire, 3, 10) };
		flame.projectileExplosions = new ProjectileExplosion[] { onEnd };

		GameObject boltObj = Make("Lightning Bolt", null, Vector3.zero);
		boltObj.AddComponent<ParticleSystem>();
		LightningBolt bolt = boltObj.AddComponent<LightningBolt>();
		bolt.lifeTime = 0.5f;
		// Not moved: speed only gives the weapon its range (speed * lifeTime).
		bolt.speed = 12;
		// Taken every frame that the bolt crosses a character.
		bolt.damage = 1;
		bolt.layerMask = hitLayers;
		// The bolt gets scenery and characters as separate masks, 256 and 1, alongside the
		// combined layerMask.
		bolt.sceneryLayer = 1 << Scenery;
		bolt.characterLayer = 1 << 0;
		bolt.minMax = new Vector2(5, 40);
		bolt.scale = 0.5f;

		GameObject rocketObj = Make("Homing Rocket", null, Vector3.zero);
		Show(rocketObj, Mat("Rocket", "_Color"));
		SphereCollider rocketCollider = rocketObj.AddComponent<SphereCollider>();
		rocketCollider.isTrigger = true;
		rocketCollider.radius = 0.2f;
		Sfx rocketSfx = rocketObj.AddComponent<Sfx>();
		// The audio clips are blank, with lengths of 1 s each.
		rocketSfx.startAudioClip = new AudioClip("Rocket Launch", 1);
		rocketSfx.destroyAudioClip = new AudioClip("Rocket Explode", 1);
		HomingRocket rocket = rocketObj.AddComponent<HomingRocket>();
		rocket.speed = 3;
		rocket.lifeTime = 6;
		rocket.damage = 25;
		rocket.layerMask = hitLayers;
		// The rocket ends in the same shared explosion as the flame.
		rocket.projectileExplosions = new ProjectileExplosion[] { onEnd };
		rocketObj.AddComponent<ProjectileGrowing>().speed = 1;

		// The arguments map to fireRate 0.1, ammo 100 and weight 0.2. The other weapons follow the
		// same order.
		a.flamethrower = WeaponPrefab("Flamethrower", WeaponType.Flamethrower, flame, new Color(1, 0.5f, 0), 0.1f, 100, 0.2f);
		a.flamethrower.warmupTime = 0.3f;
		GameObject flameParticles = Make("Flame Particles", null, Vector3.zero);
		WeaponParticle particle = new WeaponParticle();
		particle.particleSystem = flameParticles.AddComponent<ParticleSystem>();
		// Uses the muzzle that WeaponPrefab just created, so this must come after that call.
		particle.spawnTrans = a.flamethrower.projectileSpawn1;
		particle.whenFiring = true;
		particle.originalEmissionRate = 50;
		particle.originalStartSize = 0.5f;
		particle.originalStartLifetime = 0.5f;
		a.flamethrower.weaponParticles = new WeaponParticle[] { particle };
		// Adds an empty clip registered under the name "Firing".
		AnimationClip firing = new AnimationClip();
		firing.name = "Firing";
		a.flamethrower.gameObject.AddComponent<Animation>().AddClip(firing, "Firing");

		a.lightningGun = WeaponPrefab("Lightning Gun", WeaponType.LightningGun, bolt, new Color(0, 1, 1), 0.5f, 20, 0.4f);

		a.rocketLauncher = WeaponPrefab("Rocket Launcher", WeaponType.Flamethrower, rocket, Color.red, 2, 100, 0.5f);
		a.rocketLauncher.infiniteAmmo = true;
		// The boss aims with its head, not its body.
		a.rocketLauncher.forwardAngleRange = 180;
		a.rocketLauncher.checkIfInPlayer = false;
		a.rocketLauncher.numCachedProjectiles = 5;

		// One death effect prefab is shared by both characters.
		GameObject death = Make("Death Effect", null, Vector3.zero);
		OneShot(death.AddComponent<ParticleSystem>(), 1);
		death.AddComponent<WFX_AutoDestructShuriken>();
		// Blaze has health 100, speed 2, weight 0.5 and the dome material. Volt has 150, 1.5 and
		// 0.8 and no dome material.
		a.characters = new GameObject[] { CharacterPrefab("Blaze", 100, 2, 0.5f, death, true), CharacterPrefab("Volt", 150, 1.5f, 0.8f, death, false) };

		a.onFire = Effect("On Fire", PlayerEffectType.onFire, 3, 5);

		a.headText = Make("Head Text", null, Vector3.zero);
		a.headText.AddComponent<TextMesh>();

		a.scalePickup = Make("Scale Pickup", null, Vector3.zero);
		Show(a.scalePickup, Mat("Pickup", "_Color"));
		Pickup pickup = a.scalePickup.AddComponent<Pickup>();
		pickup.type = PickupType.scale;
		pickup.spawnIndicatorColor = Color.green;

		// Cloned at spawn points through xtraSpawnObj. It removes itself after a delay of 1.
		a.spawnEffect = Make("Spawn Effect", null, Vector3.zero);
		a.spawnEffect.AddComponent<ParticleSystem>();
		a.spawnEffect.AddComponent<WFX_Demo_DeleteAfterDelay>().delay = 1;

		a.spawnIndicator = Make("Spawn Indicator", null, Vector3.zero);
		// The rim material exposes _RimColor and _RimWidth for RimWidthPulse, which runs between
		// 0.2 and 1.
		Show(a.spawnIndicator, Mat("Rim", "_Color", "_RimColor", "_RimWidth"));
		a.spawnIndicator.AddComponent<RimWidthPulse>().minMax = new Vector2(0.2f, 1);
		a.spawnIndicator.AddComponent<SpinObject>().ySpeed = 90;
	}

	static Weapon WeaponPrefab(string name, WeaponType type, Projectile projectile, Color indicator, float fireRate, int ammo, float weight)
	{
		// The weapon body gets its own material named after the weapon.
		GameObject go = Make(name, null, Vector3.zero);
		Show(go, Mat(name, "_Color"));
		// The muzzle sits half a unit ahead of the weapon body.
		GameObject muzzle = Make("Projectile Spawn", go, new Vector3(0, 0, 0.5f));
		// A weapon fires along -up of its projectile spawn.
		muzzle.transform.localRotation = Quaternion.Euler(-90, 0, 0);
		Sfx sfx = go.AddComponent<Sfx>();
		// Clip names are built from the weapon name, for example "Flamethrower Start",
		// "Flamethrower Loop" and "Flamethrower Stop".
		sfx.startAudioClip = new AudioClip(name + " Start", 0.3f);
		sfx.updateAudioClip = new AudioClip(name + " Loop", 1);
		sfx.destroyAudioClip = new AudioClip(name + " Stop", 0.3f);
		sfx.loopUpdateClip = true;
		sfx.enableOnStart = false;
		Weapon weapon = go.AddComponent<Weapon>();
		weapon.type = type;
		weapon.projectileSpawn1 = muzzle.transform;
		weapon.projectilePrefab = projectile;
		weapon.spawnIndicatorColor = indicator;
		weapon.fireRate = fireRate;
		weapon.ammo = ammo;
		weapon.weight = weight;
		return weapon;
	}

	static GameObject CharacterPrefab(string name, float health, float speed, float weight, GameObject deathEffect, bool domeLit)
	{
		GameObject go = Make(name, null, Vector3.zero);
		// The characters and the boss share the "Player" tag.
		go.tag = "Player";
		SphereCollider shape = go.AddComponent<SphereCollider>();
		shape.radius = 0.5f;
		// A radius of 0.5 raised by 0.5 puts the sphere's bottom at the object's origin, spanning
		// y 0 to 1.
		shape.center = new Vector3(0, 0.5f, 0);
		go.AddComponent<Rigidbody>();
		go.AddComponent<Animator>();
		GameObject body = Make("Body", go, new Vector3(0, 0.5f, 0));
		Show(body, Mat(name, "_Color"));
		GameObject hand = Make("Gun Hand", go, new Vector3(0.3f, 0.5f, 0.3f));
		// A single rag doll part, placed at the top of the collider.
		GameObject part = Make("Rag Doll Part", go, new Vector3(0, 1, 0));
		part.AddComponent<SphereCollider>().radius = 0.25f;
		part.AddComponent<Rigidbody>();

		Character character = go.AddComponent<Character>();
		character.characterName = name;
		character.health = health;
		character.moveSpeed = speed;
		character.baseWeight = weight;
		character.turnSpeed = 5;
		character.rotateSpeed = 90;
		character.jumpAmt = 300;
		character.gunHandTrans = hand.transform;
		character.colorObjs = new GameObject[] { body };
		RagDollParts ragDoll = new RagDollParts();
		ragDoll.obj = part;
		character.ragDollParts = new RagDollParts[] { ragDoll };
		Character.DeathSpawnObj deathSpawn = new Character.DeathSpawnObj();
		deathSpawn.objs = new GameObject[] { deathEffect };
		character.deathSpawnObjs = new Character.DeathSpawnObj[] { deathSpawn };
		// Only here does the root itself get a renderer, carrying the dome material that
		// DomeLightDirection uses. The visible body is a separate child.
		if (domeLit)
		{
			Show(go, Mat(name + " Dome", "_SkyDirectionX", "_SkyDirectionY", "_SkyDirectionZ", "_Gc", "_Sc", "_Gb", "_Sb"));
			go.AddComponent<DomeLightDirection>();
		}
		return go;
	}

	static PlayerEffect Effect(string name, PlayerEffectType type, float activeTime, float damage)
	{
		// Every call builds a new object, so each effect is its own prefab.
		GameObject go = Make(name, null, Vector3.zero);
		go.AddComponent<ParticleSystem>();
		PlayerEffect effect = go.AddComponent<PlayerEffect>();
		effect.type = type;
		effect.activeTime = activeTime;
		effect.damage = damage;
		return effect;
	}

	// ---- "00 GameManager" ----

	static void GameManagerScene(Assets a)
	{
		GameObject ctrl = Make("CTRL", null, Vector3.zero);
		// First: the set of required managers completes after it, so Awake2 runs once.
		ctrl.AddComponent<AnalyticsManager>();
		GameManager game = ctrl.AddComponent<GameManager>();
		game.version = "1.0";
		ctrl.AddComponent<GuiFPS>().pos = new Vector2(10, 10);
		ctrl.AddComponent<NetworkView>();
		ControllerManager controllers = ctrl.AddComponent<ControllerManager>();
		controllers.allowNetworkControllers = true;
		// Each platform gets its own array instance holding the same TextAssets. With no mappings
		// folder, all four arrays are empty.
		controllers.preInstallControllersPC = (TextAsset[])a.mappings.Clone();
		controllers.preInstallControllersMAC = (TextAsset[])a.mappings.Clone();
		controllers.preInstallControllersLINUX = (TextAsset[])a.mappings.Clone();
		controllers.preInstallControllersOUYA = (TextAsset[])a.mappings.Clone();
		ctrl.AddComponent<PlayerManager>();
		ctrl.AddComponent<AIManager>();
		WeaponManager weapons = ctrl.AddComponent<WeaponManager>();
		weapons.weapons = new List<Weapon> { a.flamethrower, a.lightningGun };
		weapons.ammoBar = Texture("Ammo Bar");
		GameTypeController gameTypes = ctrl.AddComponent<GameTypeController>();
		// "Kill Limit" has maxTime 0 and maxKills 5. "Time Limit" has 60 s and no kill limit.
		gameTypes.gameTypes = new GameTypeHelper[] { GameType("Kill Limit", 0, 5), GameType("Time Limit", 60, 0) };
		ctrl.AddComponent<SfxManager>();
		ctrl.AddComponent<OUYAManager>();
		// LogManager sits on its own child object under CTRL rather than on CTRL itself.
		Make("Log", ctrl, Vector3.zero).AddComponent<LogManager>();

		// A child of CTRL, ten units back, looking along +z at the menu objects near the origin.
		GameObject camObj = Make("Interface Camera", ctrl, new Vector3(0, 0, -10));
		game.interfaceCam = camObj.AddComponent<Camera>();
		AudioSource music = camObj.AddComponent<AudioSource>();
		// A blank 120 s clip that loops. MainMenu gets it as menuBgAudio.
		music.clip = new AudioClip("Menu Music", 120);
		music.loop = true;
		music.playOnAwake = true;

		game.controllerAlertObj = Make("Controller Alert", ctrl, new Vector3(0, 0, 1));
		game.controllerAlertObj.AddComponent<ControllerAlert>();
		game.controllerAlertObj.AddComponent<TextMesh>().text = "Unknown controller found: click to map it";
		// Starts hidden, after its components and text are set.
		game.controllerAlertObj.SetActive(false);

		MainMenu(ctrl, a, music);
	}

	static GameTypeHelper GameType(string name, float maxTime, int maxKills)
	{
		GameTypeHelper type = new GameTypeHelper();
		type.name = name;
		type.maxTime = maxTime;
		type.maxKills = maxKills;
		type.mat = Mat(name, "_Color");
		// An empty array rather than null, so code that walks it finds no restriction entries.
		type.onlyWeaponTypes = new WeaponType[0];
		return type;
	}

	static void MainMenu(GameObject ctrl, Assets a, AudioSource music)
	{
		GameObject root = Make("Main Menu", ctrl, Vector3.zero);
		MainMenuManager menu = root.AddComponent<MainMenuManager>();
		menu.characterObjs = a.characters;
		menu.menuBgAudio = music;
		menu.instructionText = Text("Instruction Text", root, new Vector3(0, 3.5f, 0), "");

		menu.playerSelectScreen = Make("Player Select", root, Vector3.zero);
		// Four slots, one per possible player.
		menu.playerSelectors = new PlayerSelector[4];
		for (int i = 0; i < menu.playerSelectors.Length; i++)
		{
			menu.playerSelectors[i] = Selector(menu.playerSelectScreen, i);
		}

		menu.gameTypeAndLevelScreen = Make("Game Type And Level", root, Vector3.zero);
		menu.gameTypeObj = Make("Game Type", menu.gameTypeAndLevelScreen, new Vector3(-2, 0, 0));
		Show(menu.gameTypeObj, Mat("Game Type", "_Color"));
		Level level = new Level();
		level.levelName = "Level 01";
		// The filename matches a scene name given to RegisterScene in Register.
		level.filename = "Level 01";
		level.mat = Mat("Level 01", "_Color");
		menu.levels = new Level[] { level };
		menu.levelImageObj = Make("Level Image", menu.gameTypeAndLevelScreen, new Vector3(2, 0, 0));
		Show(menu.levelImageObj, level.mat);
		// Only the player select screen starts visible. This screen is hidden until it is used.
		menu.gameTypeAndLevelScreen.SetActive(false);

		// Outside the menu object, which is hidden while a level plays.
		menu.inGameMenu = new Menu();
		menu.inGameMenu.menuRootObj = Make("In-Game Menu", ctrl, Vector3.zero);
		menu.inGameMenu.menuButtons = new MenuButton[] {
			InGameButton("Continue", MenuButtonAction.continueGame, menu.inGameMenu.menuRootObj, 0),
			InGameButton("Menu", MenuButtonAction.goToMenu, menu.inGameMenu.menuRootObj, -0.2f) };
		menu.inGameMenu.playerName = Text("Player Name Text", menu.inGameMenu.menuRootObj, new Vector3(0, 0.2f, 0), "");
		// Hidden until a level is running.
		menu.inGameMenu.menuRootObj.SetActive(false);
	}

	static PlayerSelector Selector(GameObject screen, int i)
	{
		// The suffix is 1-based, so slot 0 is " 1".
		string suffix = " " + (i + 1);
		// x = -4.5 + 3i gives -4.5, -1.5, 1.5 and 4.5, four slots centered on 0.
		GameObject slot = Make("Slot" + suffix, screen, new Vector3(-4.5f + 3 * i, 0, 0));
		PlayerSelector selector = new PlayerSelector();
		// Slots 1 and 3 start on Blaze, slots 2 and 4 on Volt.
		selector.characterObjId = i % 2;
		selector.characterPos = Make("Character Pos" + suffix, slot, Vector3.zero).transform;
		// The three stat bars stack below the name at y -1.6, -1.8 and -2.
		selector.healthBar = Bar("Health Bar" + suffix, slot, -1.6f);
		selector.speedBar = Bar("Speed Bar" + suffix, slot, -1.8f);
		selector.weightBar = Bar("Weight Bar" + suffix, slot, -2);
		selector.controllerText = Text("Controller Text" + suffix, slot, new Vector3(0, 2.2f, 0), "");
		selector.nameText = Text("Name Text" + suffix, slot, new Vector3(0, -1.2f, 0), "");
		// The flag sits behind the slot at z 1.
		selector.bgObj = Make("Flag" + suffix, slot, new Vector3(0, 1, 1));
		Show(selector.bgObj, Mat("Flag", "_Color", "_Sc"));
		selector.bgObj.AddComponent<ParticleSystem>();
		selector.playerSelectParticles = Make("Select Particles" + suffix, slot, Vector3.zero).AddComponent<ParticleSystem>();
		// Not started on load. It plays as a 0.5 s one-shot burst when triggered.
		selector.playerSelectParticles.playOnAwake = false;
		OneShot(selector.playerSelectParticles, 0.5f);
		return selector;
	}

	static Transform Bar(string name, GameObject parent, float y)
	{
		GameObject bar = Make(name, parent, new Vector3(0, y, 0));
		Show(bar, Mat("Bar", "_Color"));
		// Flattened to a thin strip, 1 × 0.1 × 0.1.
		bar.transform.localScale = new Vector3(1, 0.1f, 0.1f);
		return bar.transform;
	}

	static MenuButton InGameButton(string name, MenuButtonAction action, GameObject root, float y)
	{
		MenuButton button = new MenuButton();
		button.name = name;
		button.action = action;
		button.buttonBG = Make(name + " Button", root, new Vector3(0, y, 0));
		Show(button.buttonBG, Mat("Menu Button", "_Color"));
		// The button's name doubles as its label text.
		button.testMesh = Text(name + " Text", button.buttonBG, Vector3.zero, name);
		return button;
	}

	// ---- "Level 01" ----

	static void LevelScene(Assets a)
	{
		GameObject level = Make("Level 01", null, Vector3.zero);

		Material groundMat = Mat("Ground", "_Color", "_MainTex");
		// A centre at -0.5 with height 1 puts the ground's top at y 0. It is 20 × 20.
		GameObject ground = Box("Ground", level, new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20), groundMat);
		ground.layer = Scenery;
		// UvAnimate gets the same material instance as the ground's renderer.
		ground.AddComponent<UvAnimate>().mat = groundMat;
		// Walls: the scenery that shots and lightning bolts hit.
		Material wallMat = Mat("Wall", "_Color");
		for (int i = 0; i < 4; i++)
		{
			bool alongX = i < 2;
			// Walls 1 and 2 run along x at z -10 and 10. Walls 3 and 4 run along z at x -10 and
			// 10. A length of 21 makes them overlap at the corners, and a centre at 1.5 with
			// height 3 spans y 0 to 3.
			float side = i % 2 == 0 ? -10 : 10;
			GameObject wall = Box("Wall " + (i + 1), level, alongX ? new Vector3(0, 1.5f, side) : new Vector3(side, 1.5f, 0),
				alongX ? new Vector3(21, 3, 1) : new Vector3(1, 3, 21), wallMat);
			wall.layer = Scenery;
		}

		GameObject dome = Make("Dome Light", level, new Vector3(0, 10, 0));
		dome.AddComponent<DomeLightSkyAndGroundColors>();

		SpawnPoint[] spawnPoints = new SpawnPoint[4];
		for (int i = 0; i < spawnPoints.Length; i++)
		{
			// Gives (-5,0,-5), (5,0,-5), (-5,0,5) and (5,0,5) for i = 0 to 3.
			Vector3 position = new Vector3(i % 2 == 0 ? -5 : 5, 0, i < 2 ? -5 : 5);
			GameObject point = Make("Spawn Point " + (i + 1), level, position);
			// Turns each point to face the arena centre. Point 1 faces along (5,0,5).
			point.transform.rotation = Quaternion.LookRotation(-position);
			GameObject pad = Make("Spawn Pad " + (i + 1), point, Vector3.zero);
			spawnPoints[i] = point.AddComponent<SpawnPoint>();
			// Show returns the renderer, so the pad's renderer goes straight into the colour list.
			spawnPoints[i].toColorMeshes = new MeshRenderer[] { Show(pad, Mat("Spawn Pad", "_Color")) };
			spawnPoints[i].xtraSpawnObj = a.spawnEffect;
		}

		Spawner("Weapon Spawner", level, new Vector3(-3, 0, 0)).spawnIndicatorObj = a.spawnIndicator;
		WeaponSpawner pickups = Spawner("Pickup Spawner", level, new Vector3(3, 0, 0));
		pickups.onlyUsePickups = true;
		// Returns the Pickup component that BuildPrefabs added to the shared prefab.
		pickups.pickups = new Pickup[] { a.scalePickup.GetComponent<Pickup>() };

		GameObject board = Make("Scoreboard", level, new Vector3(0, 4, -8));
		Scoreboard scoreboard = board.AddComponent<Scoreboard>();
		scoreboard.scoreboardObj = board;
		scoreboard.scoreboardText = Text("Scoreboard Text", board, Vector3.zero, "");

		// Looks along -z: characters run along -stick, so up on the stick is away from the camera.
		GameObject camObj = Make("Main Camera", level, new Vector3(0, 12, 12));
		camObj.tag = "MainCamera";
		// Yaw 180 faces -z and pitch 45 tilts downward. From (0,12,12), 12 units down and 12 along
		// -z reach the origin.
		camObj.transform.rotation = Quaternion.Euler(45, 180, 0);
		Camera cam = camObj.AddComponent<Camera>();

		GameObject bolt = Make("Lightning Bolt Effect", level, new Vector3(-8, 3, -8));
		bolt.AddComponent<ParticleSystem>();
		LightningBoltEffect boltEffect = bolt.AddComponent<LightningBoltEffect>();
		// The target offset is local. With no rotation, the bolt runs from (-8,3,-8) to (8,3,-8).
		boltEffect.target = Make("Bolt Target", bolt, new Vector3(16, 0, 0)).transform;
		boltEffect.numParticles = 50;

		Boss(level, a);

		// Added after the spawn points, boss and camera exist, so every field it gets already
		// refers to built objects.
		SceneControl control = level.AddComponent<SceneControl>();
		control.playerSpawnPoints = spawnPoints;
		control.mainCam = cam;
		control.playerHeadTextObj = a.headText;
		control.domeLight = dome.transform;
		control.loadingScreen = Texture("Loading Screen");
		control.loadingScreenTime = 1;
		control.sceneXZAudioSize = new Vector2(10, 10);
		control.characterIconMaterial = Mat("Character Icon", "_Color");
		control.bgSound = level.AddComponent<AudioSource>();
		control.bgSound.clip = new AudioClip("Level Music", 120);
		control.bgSound.loop = true;
		control.bgSound.playOnAwake = true;
	}

	static WeaponSpawner Spawner(string name, GameObject level, Vector3 position)
	{
		GameObject go = Make(name, level, position);
		SphereCollider trigger = go.AddComponent<SphereCollider>();
		trigger.isTrigger = true;
		trigger.radius = 0.75f;
		// The trigger sphere is raised by 0.5, so its bottom is 0.25 below the ground surface.
		trigger.center = new Vector3(0, 0.5f, 0);
		return go.AddComponent<WeaponSpawner>();
	}

	static void Boss(GameObject level, Assets a)
	{
		GameObject boss = Make("Zapper Boss", level, new Vector3(0, 0, -6));
		boss.tag = "Player";
		SphereCollider shape = boss.AddComponent<SphereCollider>();
		shape.radius = 0.75f;
		shape.center = new Vector3(0, 0.75f, 0);
		boss.AddComponent<Rigidbody>();
		Material flow = Mat("Boss", "_Color", "_FlowTexture");
		Show(boss, flow);
		boss.AddComponent<UvAnimateFlow>().mat = flow;
		GameObject head = Make("Head", boss, new Vector3(0, 1.5f, 0));
		// A child of the head rather than the body, so it turns with the head. It becomes
		// gunHandTrans.
		GameObject gun = Make("Boss Gun", head, new Vector3(0, 0, 0.5f));

		Character character = boss.AddComponent<Character>();
		character.characterName = "Zapper";
		character.levelBoss = true;
		// A turret: it aims with its head and does not walk.
		character.moveSpeed = 0;
		character.turnSpeed = 0;
		character.health = 300;
		character.gunHandTrans = gun.transform;
		character.colorObjs = new GameObject[] { boss };
		// Holds the shared rocket launcher prefab, not a copy made here.
		character.startingWeapons = new List<Weapon> { a.rocketLauncher };
		boss.AddComponent<Zapper>().head = head.transform;
		FireElemental fire = boss.AddComponent<FireElemental>();
		fire.onFireEffect = a.onFire;
		fire.setOnFireRange = 1.5f;
	}

	// ---- "ControllerMapper 01" ----

	static void ControllerMapperScene()
	{
		GameObject root = Make("ControllerMapper", null, Vector3.zero);
		ControllerMapper mapper = root.AddComponent<ControllerMapper>();
		mapper.rootGameObj = root;
		GameObject camObj = Make("Mapper Camera", root, new Vector3(0, 0, -10));
		camObj.tag = "MainCamera";
		mapper.cam = camObj.AddComponent<Camera>();
		// 1536, the Buttons and BG layers.
		mapper.buttonLayers = (1 << Buttons) | (1 << BG);
		Material mat = Mat("Mapper Button", "_Color");

		// Two columns of OUYA buttons; buttons take buttons, sticks and d-pad take axes, triggers both.
		mapper.buttons = new List<ControllerMapperOuyaButtons>();
		for (int i = 0; i < OuyaButtons.Length; i++)
		{
			string name = OuyaButtons[i];
			ControllerMapperOuyaButtons button = new ControllerMapperOuyaButtons();
			button.name = name;
			// i = 0 lands at (-9, 4.5). i = 7 starts the second column at (-7.5, 4.5). i = 12
			// lands at (-7.5, -3).
			button.OuyaButtonObj = Button(name, root, new Vector3(-9 + 1.5f * (i / 7), 4.5f - 1.5f * (i % 7), 0), mat);
			button.attachedInputs = new List<ControllerMapperInputButtons>();
			// "O" and "Menu" take only buttons. "Left Stick X" and "DPad Y" take only axes. "Left
			// Trigger" takes both.
			bool axes = name.Contains("Stick") || name.Contains("DPad");
			button.allowButtonsMapping = !axes;
			button.allowAxisMapping = axes || name.Contains("Trigger");
			mapper.buttons.Add(button);
		}

		mapper.inputs = new List<ControllerMapperInputButtons>();
		// Button inputs have ids 0 to 19 in a grid four wide and five tall, from (-5, 4.5) to
		// (-0.5, -1.5).
		for (int i = 0; i < 20; i++)
		{
			ControllerMapperInputButtons input = new ControllerMapperInputButtons();
			input.id = i;
			input.buttonObj = Button("Button " + i, root, new Vector3(-5 + 1.5f * (i % 4), 4.5f - 1.5f * (i / 4), 0), mat);
			mapper.inputs.Add(input);
		}
		// Axis inputs have ids 1 to 8, so they reuse ids 1 to 8 of the button entries in the same
		// list. They are the only entries with axisObj set.
		for (int i = 1; i <= 8; i++)
		{
			ControllerMapperInputButtons input = new ControllerMapperInputButtons();
			input.id = i;
			// Two columns at x 2 and 5.5, with four rows from y 4.5 down to 0.
			input.buttonObj = Button("Axis " + i, root, new Vector3(2 + 3.5f * ((i - 1) / 4), 4.5f - 1.5f * ((i - 1) % 4), 0), mat);
			input.axisObj = Make("Axis " + i + " Bar", input.buttonObj, new Vector3(0, -0.6f, 0));
			Show(input.axisObj, mat);
			input.axisObj.transform.localScale = new Vector3(1, 0.15f, 0.1f);
			// A child of the axis button, so the offset of 1.5 is from that button.
			input.axisInvertObj = Button("Axis " + i + " Invert", input.buttonObj, new Vector3(1.5f, 0, 0), mat);
			mapper.inputs.Add(input);
		}

		mapper.testButtonObj = Button("Test", root, new Vector3(3, -3, 0), mat);
		mapper.doneButtonObj = Button("Done", root, new Vector3(6, -3, 0), mat);
		mapper.controllerName = Text("Controller Name", root, new Vector3(-4, -4, 0), "");
		mapper.uidTextmesh = Text("UID", root, new Vector3(-4, -4.6f, 0), "");
		mapper.instructionText = Text("Instruction", root, new Vector3(0, -5.2f, 0), "");
		mapper.messageObj = Make("Message", root, new Vector3(0, 0, -1));
		mapper.messageText = Text("Message Text", mapper.messageObj, Vector3.zero, "");
		// The message panel starts hidden, after its text is created.
		mapper.messageObj.SetActive(false);
	}

	static GameObject Button(string name, GameObject parent, Vector3 position, Material mat)
	{
		GameObject button = Box(name, parent, position, new Vector3(1, 1, 0.2f), mat);
		// The Buttons layer is inside mapper.buttonLayers, so these objects match that mask.
		button.layer = Buttons;
		return button;
	}

	// ---- "ControllerMapperEditor 01" ----

	static void ControllerMapperEditorScene()
	{
		GameObject root = Make("ControllerMapperEditor", null, Vector3.zero);
		ControllerMapperEditor editor = root.AddComponent<ControllerMapperEditor>();
		editor.rootGameObj = root;
		editor.listTextMesh = Text("Mapping List", root, Vector3.zero, "");
		GameObject camObj = Make("Editor Camera", root, new Vector3(0, 0, -10));
		camObj.tag = "MainCamera";
		camObj.AddComponent<Camera>();
	}

	// ---- helpers ----

	static GameObject Make(string name, GameObject parent, Vector3 localPosition)
	{
		GameObject go = new GameObject(name);
		// With no parent, the local position is also the world position.
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.localPosition = localPosition;
		return go;
	}

	static TextMesh Text(string name, GameObject parent, Vector3 localPosition, string text)
	{
		TextMesh mesh = Make(name, parent, localPosition).AddComponent<TextMesh>();
		mesh.text = text;
		return mesh;
	}

	/// <summary>A shown object with a box collider of the given size.</summary>
	static GameObject Box(string name, GameObject parent, Vector3 localPosition, Vector3 size, Material mat)
	{
		GameObject go = Make(name, parent, localPosition);
		Show(go, mat);
		// The collider size is given in local units, and the object's scale still applies.
		go.AddComponent<BoxCollider>().size = size;
		return go;
	}

	static MeshRenderer Show(GameObject go, Material mat)
	{
		MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
		meshRenderer.material = mat;
		return meshRenderer;
	}

	/// <summary>A burst that ends: not looping, emitting for duration seconds.</summary>
	static void OneShot(ParticleSystem particles, float duration)
	{
		particles.loop = false;
		particles.duration = duration;
		// Every one-shot uses a 0.5 s particle lifetime, whatever its duration.
		particles.startLifetime = 0.5f;
	}

	static Material Mat(string name, params string[] properties)
	{
		// Each call makes a new shader and material, so equal names still give separate instances.
		// For example, every Bar call gets its own "Bar" material.
		Material mat = new Material(new Shader(name, properties));
		mat.name = name;
		return mat;
	}

	static Texture2D Texture(string name)
	{
		// A named 4 × 4 placeholder.
		Texture2D texture = new Texture2D(4, 4);
		texture.name = name;
		return texture;
	}
}

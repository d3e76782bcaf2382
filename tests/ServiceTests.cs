/*
 * Tests for the game's services and visual helpers, run in a live scene. Each test drives the game
 * by advancing frames, holding keys or clicking, then checks the screen text or component state.
 * Playing looks up the sound manager's pooled sources. The analytics test captures Console.Out and
 * restores it in a finally block. Expected values assume 60 frames a second, as
 * GuiFPSShowsTheFrameRate checks, so 30 frames is half a second.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ServiceTests : JobTest
{
	/// <summary>The manager's pooled source that plays the clip, or null.</summary>
	static AudioSource Playing(string clip)
	{
		// Returns the first child source whose clip has that name and is playing. A source with no
		// clip is skipped, which is the state a source is left in when it goes back to the pool.
		foreach (AudioSource source in Managers.sfxManager.GetComponentsInChildren<AudioSource>())
			if (source.clip != null && source.clip.name == clip && source.isPlaying) return source;
		return null;
	}

	[Fact]
	public void AFiringWeaponsSoundsComeFromThePoolAndGoBack()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Character character = Player1.character;
		character.AddWeapon(WeaponType.Flamethrower);
		Frames(2);
		Input.SetKey(Button(1, 0), true);
		Frames(2);
		Assert.NotNull(Playing("Flamethrower Start"));
		Frames(20);
		AudioSource loop = Playing("Flamethrower Loop");
		// While the loop plays, its source is out of the free pool.
		Assert.DoesNotContain(loop, Managers.sfxManager.freeSources);
		// Panned to where the sound is, left to right across the level.
		Assert.Equal(character.GetCurrentWeapon().transform.position.x / 10, loop.pan, 3);

		Input.SetKey(Button(1, 0), false);
		Frames(2);
		// Releasing the button puts the loop's source back in freeSources with its clip cleared.
		// The stop clip plays on a separate source.
		Assert.Contains(loop, Managers.sfxManager.freeSources);
		Assert.Null(loop.clip);
		Assert.NotNull(Playing("Flamethrower Stop"));
	}

	[Fact]
	public void TheLogPanelShowsAtTheRightEdgeWithWhatTheGameLogged()
	{
		StartGame(XBoxPad);
		Frames(65);
		// A keyboard found at the next check of the pads is logged and left out.
		Plug("USB Keyboard");
		Frames(60);
		// The Log button is hidden until the mouse comes near the right edge, here x = 1250.
		Assert.DoesNotContain("button: Log", Screen());
		Input.SetMousePosition(new Vector3(1250, 100, 0));
		Frames(1);
		Assert.Contains("button: Log", Screen());

		Click(new Vector3(1250, 700, 0));
		string screen = Screen();
		// The screen dump shows newlines as the two characters \n, so the C# literal doubles the
		// backslash.
		Assert.Contains("label: LogManager started...\\n", screen);
		Assert.Contains("\\nIGNORING KEYBOARD: USB Keyboard\\n", screen);
		Input.SetKey(KeyCode.D, true);
		Frames(1);
		Input.SetKey(KeyCode.D, false);
		Frames(1);
		// After a tap of D, the log text is no longer on screen.
		Assert.DoesNotContain("LogManager started", Screen());
	}

	[Fact]
	public void AnalyticsReportsANewMappingAndTheStartAndEndOfALevel()
	{
		// Analytics events appear as console lines. Redirecting Console.Out into a StringWriter
		// lets the asserts read them.
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try
		{
			// Turns AI players off before the game starts.
			PlayerPrefs.SetInt("Ai players", 0);
			StartGame(XBoxPad, "Generic USB Joystick");
			OpenTheMapper();
			Click("O");
			Click("Button 0");
			Click("Done");
			Assert.Contains("Analytics: NewControllerMapping {\"version\":1,\"controllerName\":\"Generic USB Joystick\"", log.ToString());

			ChooseLevel();
			Frames(60);
			Tap(1, 0);
			Assert.Contains("Analytics: StartLevel Level 01", log.ToString());
			// Menu, stick up to the "Menu" button, O.
			Tap(1, 7);
			Stick(0, 1, 2);
			Tap(1, 0);
			Assert.Contains("Analytics: EndLevel Level 01 quitToMenu=True restarted=False quitGame=False", log.ToString());
		}
		finally
		{
			// Restores the console so later tests do not write into this test's StringWriter.
			Console.SetOut(console);
		}
	}

	// ---- the visual helpers ----

	[Fact]
	public void TheLevelsSurfacesScrollAndTheSpawnIndicatorPulsesAndSpins()
	{
		JoinAndPlayLevel(aiPlayers: false);
		Material ground = GameObject.Find("Ground").GetComponent<UvAnimate>().mat;
		Material boss = Boss.GetComponent<UvAnimateFlow>().mat;
		GameObject indicator = GameObject.Find("Spawn Indicator(Clone)");
		float groundU = ground.mainTextureOffset.x, bossU = boss.GetTextureOffset("_FlowTexture").x;
		float yaw = indicator.transform.eulerAngles.y;
		Frames(30);
		// A texture width each second; 90 degrees each second.
		Assert.Equal(groundU + 0.5f, ground.mainTextureOffset.x, 3);
		Assert.Equal(bossU + 0.5f, boss.GetTextureOffset("_FlowTexture").x, 3);
		// Mathf.Repeat wraps the expected yaw into [0, 360). A start of 330 expects 15.
		Assert.Equal(Mathf.Repeat(yaw + 45, 360), indicator.transform.eulerAngles.y, 2);
		Assert.InRange(indicator.renderer.material.GetFloat("_RimWidth"), 0.2f, 1.2f);
		// The rim width is PingPong(time, 1) + 0.2, so it stays between 0.2 and 1.2.
		Assert.Equal(Mathf.PingPong(Time.time, 1) + 0.2f, indicator.renderer.material.GetFloat("_RimWidth"), 3);
	}

	[Fact]
	public void DomeLightDirectionPointsItsShaderAtTheDomeLight()
	{
		GameObject dome = new GameObject("Dome");
		dome.transform.position = new Vector3(0, 10, 0);
		dome.AddComponent<DomeLightSkyAndGroundColors>().skyBrightness = 0.5f;
		GameObject lit = new GameObject("Lit");
		lit.transform.position = new Vector3(10, 0, 0);
		lit.AddComponent<MeshRenderer>().material = new Material(new Shader("Dome", "_SkyDirectionX", "_SkyDirectionY", "_SkyDirectionZ"));
		DomeLightDirection direction = lit.AddComponent<DomeLightDirection>();
		direction.brightnessScale = 2;
		Frames(1);
		Material mat = lit.renderer.material;
		// These expected values are (-10, 10, 0) normalised, the offset from Lit at (10, 0, 0) to
		// Dome at (0, 10, 0).
		Assert.Equal(-0.7071f, mat.GetFloat("_SkyDirectionX"), 3);
		Assert.Equal(0.7071f, mat.GetFloat("_SkyDirectionY"), 3);
		Assert.Equal(0, mat.GetFloat("_SkyDirectionZ"), 3);
		// _Sb is skyBrightness times brightnessScale: 0.5 × 2 = 1.
		Assert.Equal(1, mat.GetFloat("_Sb"));

		dome.transform.position = new Vector3(10, 0, 10);
		Frames(1);
		Assert.Equal(-1, mat.GetFloat("_SkyDirectionZ"), 3);

		// A target without sky and ground colours is taken as a point light.
		GameObject plain = new GameObject("Plain Light");
		plain.transform.position = new Vector3(0, 10, 0);
		GameObject other = new GameObject("Other Lit");
		other.AddComponent<MeshRenderer>().material = new Material(new Shader("Dome", "_SkyDirectionX", "_SkyDirectionY", "_SkyDirectionZ"));
		other.AddComponent<DomeLightDirection>().target = plain.transform;
		Frames(1);
		// The plain light is straight above the origin, so only the Y direction is 1.
		Assert.Equal(1, other.renderer.material.GetFloat("_SkyDirectionY"), 3);
	}

	[Fact]
	public void LightningBoltEffectDrawsItsBoltToTheTarget()
	{
		JoinAndPlayLevel(aiPlayers: false);
		ParticleSystem bolt = GameObject.Find("Lightning Bolt Effect").particleSystem;
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[100];
		// GetParticles returns how many particles were copied into the 100-slot buffer. The bolt
		// fills 50 of them, from the origin to the target.
		Assert.Equal(50, bolt.GetParticles(particles));
		Assert.Equal(Vector3.zero, particles[0].position);
		// The last one near the target, 16 m along x, off by the noise at most.
		Assert.InRange(particles[49].position.x, 14.5f, 16.5f);

		// The same with the target elsewhere in the hierarchy.
		GameObject.Find("Bolt Target").transform.parent = GameObject.Find("Level 01").transform;
		// After one frame, the bolt still reaches the target even though it has a new parent.
		Frames(1);
		bolt.GetParticles(particles);
		Assert.InRange(particles[49].position.x, 14.5f, 16.5f);
	}

	[Fact]
	public void GuiFPSShowsTheFrameRate()
	{
		StartGame(XBoxPad);
		Frames(31);
		Assert.Contains("label: 60.00 fps", Screen());
	}

	[Fact]
	public void WFXEffectsRemoveThemselvesAndTurnAtRandom()
	{
		GameObject burst = new GameObject("Burst");
		ParticleSystem particles = burst.AddComponent<ParticleSystem>();
		particles.loop = false;
		particles.duration = 0.2f;
		particles.startLifetime = 0.2f;
		burst.AddComponent<WFX_AutoDestructShuriken>();
		GameObject delayed = new GameObject("Delayed");
		delayed.AddComponent<WFX_Demo_DeleteAfterDelay>().delay = 0.2f;
		GameObject turned = new GameObject("Turned");
		turned.AddComponent<WFX_Demo_RandomDir>();
		// The random turn sets a nonzero yaw when the component is added.
		Assert.InRange(turned.transform.eulerAngles.y, 0, 360);
		Assert.NotEqual(0, turned.transform.eulerAngles.y);

		Frames(15);
		// A destroyed UnityEngine.Object converts to false. After 15 frames (0.25 s), the 0.2 s
		// delay has passed, but the burst has not yet had its half-second check.
		Assert.False(delayed);
		Assert.True(burst);
		// Gone at its check each half second, once its particles are.
		Frames(20);
		// By frame 35, about 0.58 s, the 0.5 s check finds the particles gone.
		Assert.False(burst);
	}

	[Fact]
	public void WFXDemoWallSpawnsAParticleWhereItIsClicked()
	{
		GameObject cam = new GameObject("Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.transform.position = new Vector3(0, 0, -10);
		GameObject wall = new GameObject("Wall");
		wall.AddComponent<BoxCollider>().size = new Vector3(10, 10, 1);
		WFX_Demo demo = wall.AddComponent<WFX_Demo>();
		demo.particle = new GameObject("Spark");
		// The template stays inactive. The clone is found by its "(Clone)" name.
		demo.particle.SetActive(false);
		wall.AddComponent<WFX_Demo_Wall>().demo = demo;

		Click(new Vector3(640, 360, 0));
		GameObject spark = GameObject.Find("Spark(Clone)");
		// The ray from the camera at z = -10 hits the front face of the 1-deep box at z = -0.5.
		// The spark faces back toward the camera.
		Assert.Equal(new Vector3(0, 0, -0.5f), spark.transform.position);
		Assert.True(Vector3.Dot(spark.transform.forward, -Vector3.forward) > 0.999f);
	}

	[Fact]
	public void TangentSolverGivesAQuadTangentsAlongItsU()
	{
		Mesh quad = new Mesh();
		quad.vertices = new Vector3[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(0.5f, -1, 0) };
		quad.normals = new Vector3[] { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
		// The fifth vertex's UV lies on the line of the first two: a triangle with no u or v direction.
		quad.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 0) };
		// The first two triangles form the quad. The third, 0-1-4, is degenerate in UV space.
		quad.triangles = new int[] { 0, 2, 1, 2, 3, 1, 0, 1, 4 };
		TangentSolver.Solver(quad);
		// There is one tangent per vertex, five in all. The loop checks only the quad's four.
		Assert.Equal(5, quad.tangents.Length);
		// Along u; w turns cross(normal, tangent) along v.
		for (int i = 0; i < 4; i++) Assert.Equal(new Vector4(1, 0, 0, -1), quad.tangents[i]);
	}
}

/*
 * Integration tests that drive a whole race through text commands passed to Run, which returns the
 * text they print, such as a "screen" dump of visible widgets and values. Each test first calls
 * StartRace or Start, then issues commands and checks both that printed text and live game objects
 * found through Object.FindObjectsOfType. Some tests change private fields with SetField, press
 * buttons directly with UIButton.SetPressed, or step frames with EngineHost.Frame to look at one
 * state more precisely than commands allow. The recorded drive is read once from a file beside the
 * test binaries and is shared with EndGameTests.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CarRaceTests : GameTest
{
	/// <summary>Two laps of level 1's loop on the buttons (tests/Sessions/cars.txt from the input choice to the last lap), steering in short taps.</summary>
	internal static readonly string[] s_winningDrive = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Sessions", "cars.txt"))
		.SkipWhile(l => l != "click buttonsButton").TakeWhile(l => l != "wait 12").ToArray();

	/// <summary>How far the player's car turned since that heading, in -180..180 degrees (right is positive).</summary>
	static float Turn(float heading)
	{
		// Adding 540 keeps the left operand positive, because C#'s % keeps the sign of the
		// dividend; the remainder is then shifted by -180. For example, a current yaw of 10
		// against a heading of 350 gives (10 - 350 + 540) % 360 - 180 = 20. The reverse pair gives
		// 880 % 360 - 180 = -20.
		return (Player().transform.eulerAngles.y - heading + 540f) % 360f - 180f;
	}

	/// <summary>
	/// Every one of the four cars must sit within 1 unit of some starting position, and exactly one
	/// of them carries the player controller.
	/// </summary>
	[Fact]
	public void J10TheRaceSceneHoldsTheWorldTheTrackAndTheCarsOnTheGrid()
	{
		StartRace("cars");
		Assert.Equal(2, Application.loadedLevel);
		TGTrackContainer track = Object.FindObjectOfType<TGTrackContainer>();
		Assert.True(track.GetComponentsInChildren<NCTrackNodePart>().Length > 4);
		Assert.NotNull(GameObject.Find("World1(Clone)"));
		CEVehicle[] cars = Object.FindObjectsOfType(typeof(CEVehicle)).Cast<CEVehicle>().ToArray();
		Assert.Equal(4, cars.Length);
		Assert.Single(cars, c => c.GetComponent<CEVehicleControllerPlayer>() != null);
		foreach (CEVehicle car in cars)
			Assert.Contains(track.m_startingPositions.GetComponentsInChildren<CEStartingPosition>(),
				p => (p.transform.position - car.transform.position).magnitude < 1f);
	}

	/// <summary>
	/// The first race shows the gyroButton choice. The second StartRace checks tilt steering on a
	/// fresh start. The last assertion re-enters the level from the menu and expects the input
	/// question not to be shown again.
	/// </summary>
	[Fact]
	public void J11TheFirstRaceAsksForTheInputAndTheChoiceSteers()
	{
		StartRace("cars");
		Assert.Contains("gyroButton", Run("screen"));
		Run("click buttonsButton", "wait 5");
		Assert.Equal((int)CEOptionsManager.InputTypes.BUTTONS, CEOptionsManager.GetInputType());
		float heading = Player().transform.eulerAngles.y;
		Run("hold rightButton3 0.5");
		Assert.InRange(Turn(heading), 5f, 90f);

		StartRace("cars", "i Mute 0");
		Run("click gyroButton", "wait 5");
		heading = Player().transform.eulerAngles.y;
		Run("tilt 1", "wait 0.5", "tilt 0");
		Assert.InRange(Turn(heading), 5f, 90f);
		Assert.DoesNotContain("gyroButton", Run("key Escape", "click pauseQuitButton", "wait 2", "click playButton", "click levelTile", "wait 0.1", "screen"));
	}

	/// <summary>
	/// At 2.5 s after the choice the speed still reads 0 and the position text is hidden. Two
	/// seconds later the position shows 1 / 4 and every car is faster than 1.
	/// </summary>
	[Fact]
	public void J12TheCarsWaitForTheCountdownThenGo()
	{
		StartRace("cars");
		string counting = Run("click buttonsButton", "wait 2.5", "screen");
		Assert.Contains("speedText: 0", counting);
		Assert.DoesNotContain("positionText", counting);
		Assert.Contains("positionText: 1 / 4", Run("wait 2", "screen"));
		Assert.All(Object.FindObjectsOfType(typeof(CEVehicle)).Cast<CEVehicle>(), c => Assert.True(c.GetLastLocalVelocity() > 1f));
	}

	/// <summary>
	/// With the rear-view button held, the camera lies ahead of the car, so the dot product with
	/// forward is above 0. Once the button is released it lies behind. The pause-menu toggle then
	/// switches the input to STICK, where stickDown brakes.
	/// </summary>
	[Fact]
	public void J13ThePlayerBrakesUsesATurboAndChangesViews()
	{
		StartRace("cars");
		Run("click gyroButton", "wait 10");
		float speed = Player().GetLastLocalVelocity();
		string turbo = Run("hold turboButton 0.1", "wait 1", "screen");
		Assert.Contains("Sound: Turbo", turbo);
		Assert.Contains("turboButton: 9", turbo);
		Assert.Equal(9, CEGameManager.GetTurboCnt());
		Assert.True(Player().GetLastLocalVelocity() > speed + 2f);
		ParticleSystem turboFx = Player().transform.FindChild("TurboFx").GetComponent<ParticleSystem>();
		Assert.True(turboFx.isPlaying);
		Run("wait 2");
		Assert.False(turboFx.isPlaying);
		speed = Player().GetLastLocalVelocity();
		Run("hold brakeButton 1");
		Assert.True(Player().GetLastLocalVelocity() < speed - 5f);
		int view = CEGameManager.GetPreferredCameraView();
		Run("click cameraViewButton");
		Assert.NotEqual(view, CEGameManager.GetPreferredCameraView());
		UIButton rearView = GameObject.Find("rearViewButton").GetComponent<UIButton>();
		rearView.SetPressed(true);
		Run("wait 0.5");
		Assert.True(Vector3.Dot(Camera.main.transform.position - Player().transform.position, Player().transform.forward) > 0f);
		rearView.SetPressed(false);
		Run("wait 0.5");
		Assert.True(Vector3.Dot(Camera.main.transform.position - Player().transform.position, Player().transform.forward) < 0f);
		Run("key Escape", "click pauseInputTypeToggle", "click pauseResumeButton", "wait 1");
		Assert.Equal((int)CEOptionsManager.InputTypes.STICK, CEOptionsManager.GetInputType());
		speed = Player().GetLastLocalVelocity();
		Run("hold stickDown 1");
		Assert.True(Player().GetLastLocalVelocity() < speed - 5f);
	}

	/// <summary>Braking with a tilt at speed drifts, and so does holding a button's steer at speed; letting go ends the drift.</summary>
	[Fact]
	public void J13ACarBrakingAndSteeringAtSpeedDriftsUntilItLetsGo()
	{
		// The gyro pass steers with tilt 1 and holds the brake. The buttons pass keeps tilt at 0
		// and holds rightButton3. Both must drop every wheel's sideways stiffness below 0.1 while
		// drifting and restore it after release.
		foreach (bool buttons in new[] { false, true })
		{
			StartRace("cars", "i Mute 0");
			Run(buttons ? "click buttonsButton" : "click gyroButton", "wait 11", buttons ? "tilt 0" : "tilt 1");
			UIButton pressed = GameObject.Find(buttons ? "rightButton3" : "brakeButton").GetComponent<UIButton>();
			WheelCollider[] wheels = Player().GetComponentsInChildren<WheelCollider>();
			CEIVehicleBehaviour car = Player().GetBehaviour();
			pressed.SetPressed(true);
			Run("wait 0.5");
			Assert.True(car.IsDrifting());
			Assert.NotEqual(0f, car.GetDriftInfo().m_currentDriftAngle);
			Assert.All(wheels, w => Assert.True(w.sidewaysFriction.stiffness < 0.1f));
			pressed.SetPressed(false);
			Run("tilt 0", "wait 0.1");
			Assert.False(car.IsDrifting());
			Assert.All(wheels, w => Assert.True(w.sidewaysFriction.stiffness >= 0.1f));
		}
	}

	/// <summary>Driving onto the grass reads its surface without giving the ground a copy of its material.</summary>
	[Fact]
	public void J13BTheCarReadsTheGrassWithoutCopyingItsMaterial()
	{
		StartRace("cars", "i Mute 0");
		Collider ground = GameObject.Find("Ground").GetComponent<Collider>();
		PhysicMaterial grass = ground.sharedMaterial;
		Run("click buttonsButton", "wait 5", "hold rightButton3 1.2", "wait 2");
		Assert.Contains(Player().GetComponentsInChildren<WheelCollider>(), w => w.GetGroundHit(out WheelHit hit) && hit.collider == ground);
		// Same compares references, so the collider must still hold the exact PhysicMaterial it
		// had before the car touched the grass.
		Assert.Same(grass, ground.sharedMaterial);
	}

	/// <summary>With the rotation reduction on, a rolling car is damped about its own roll axis, so alike whichever way it heads.</summary>
	[Fact]
	public void J13CARollingCarIsDampedAlikeWhicheverWayItHeads()
	{
		StartRace("cars");
		Run("click buttonsButton", "wait 1");
		Transform car = Player().transform;
		SetField(car.GetComponent<CECarPhysicsComponent>(), "m_applyRotationReduction", true);
		Rigidbody body = car.GetComponent<Rigidbody>();
		// The car is lifted 20 units so that contact with the ground does not affect the spin. It
		// is set going at 2 about its own forward axis, once at yaw 0 and once at yaw 90. After a
		// 0.02 s step, its spin is read back in local axes and compared to 4 decimals.
		Vector3 where = car.position + Vector3.up * 20f;
		Vector3[] spin = new Vector3[2];
		for (int i = 0; i < 2; i++)
		{
			car.position = where;
			car.rotation = Quaternion.Euler(0f, 90f * i, 0f);
			body.velocity = Vector3.zero;
			body.angularVelocity = car.forward * 2f;
			Run("wait 0.02");
			spin[i] = car.InverseTransformDirection(body.angularVelocity);
		}
		Assert.Equal(spin[0].x, spin[1].x, 4);
		Assert.Equal(spin[0].z, spin[1].z, 4);
	}

	[Fact]
	public void J14OpponentsFollowTheLoopAndAStuckOneRespawns()
	{
		StartRace("cars");
		// Bunched on the grid, they keep apart from the start.
		Assert.DoesNotContain("Sound: Shock", Run("click buttonsButton", "wait 10"));
		Run("wait 10");
		CEVehicle[] opponents = Object.FindObjectsOfType(typeof(CEAIVehicleController)).Cast<CEAIVehicleController>().Select(c => c.GetComponent<CEVehicle>()).ToArray();
		Assert.Equal(3, opponents.Length);
		Assert.All(opponents, o => Assert.True(o.m_currentLap >= 1 || o.m_currentCheckpoint.id > 3));

		// FreezeAll stops the body from moving by physics. A move of more than 5 units within 3 s
		// can therefore only come from the game repositioning the stuck car.
		Rigidbody stuck = opponents[0].GetComponent<Rigidbody>();
		stuck.constraints = RigidbodyConstraints.FreezeAll;
		Vector3 where = stuck.transform.position;
		Run("wait 3");
		Assert.True((stuck.transform.position - where).magnitude > 5f);
	}

	[Fact]
	public void J15LapsPositionCoinsAndWrongWayShowOnTheHud()
	{
		StartRace("cars");
		Vector3 icon = GameObject.Find("PlayerIcon(Clone)").transform.position;
		// TakeWhile is lazy, so the lap check runs before each command. The recorded drive stops
		// as soon as the player's m_currentLap leaves 0. Lap 1 in the field is shown as "2 / 2" on
		// the HUD.
		foreach (string c in s_winningDrive.TakeWhile(c => Player().m_currentLap == 0))
			Run(c);
		Assert.NotEqual(icon, GameObject.Find("PlayerIcon(Clone)").transform.position);
		string hud = Run("screen");
		Assert.Contains("lapText: 2 / 2", hud);
		Assert.Contains("positionText: 1 / 4", hud);
		Assert.Matches("coinsText: \\+ [1-9]", hud);
		Assert.Contains("Sound: Coin", string.Join("\n", m_lines));
		Assert.Equal(1, Player().m_currentLap);

		StartRace("cars", "i Mute 0");
		// Holding right for 1.2 s after the start turns the car around far enough that the HUD
		// must report the wrong way.
		Run("click buttonsButton", "wait 5", "hold rightButton3 1.2", "wait 2");
		Assert.Contains("wrongWayText: WRONG WAY", Run("screen"));
	}

	[Fact]
	public void J16PauseStopsTheRaceAndResumesRetriesOrQuits()
	{
		StartRace("cars");
		Run("click buttonsButton", "wait 6");
		string paused = Run("key Escape", "screen");
		Assert.Contains("pauseResumeButton", paused);
		Vector3 where = Player().transform.position;
		Run("wait 2");
		// During the pause the car may drift less than 0.5 units in 2 s. After resuming it must
		// cover more than 3 in 1 s.
		Assert.True((Player().transform.position - where).magnitude < 0.5f);
		Run("click pauseMuteToggle");
		Assert.True(CEOptionsManager.IsSoundMute());
		Run("click pauseResumeButton", "wait 1");
		Assert.True((Player().transform.position - where).magnitude > 3f);
		// The retry reloads scene 2. After it, the player is either back on the last starting
		// position or still almost stopped.
		Assert.Contains("scene 2", Run("hold homeButton 0.1", "click pauseRetryButton", "wait 1", "screen"));
		Assert.True(Player().transform.position == Object.FindObjectOfType<TGTrackContainer>().m_startingPositions.GetComponentsInChildren<CEStartingPosition>().Last().transform.position
			|| Player().GetLastLocalVelocity() < 1f);
		Assert.Contains("playButton", Run("key Escape", "click pauseQuitButton", "wait 2", "screen"));
	}

	[Fact]
	public void J17TheRaceEndPaysTheResultSavesItAndUnlocksTheNextLevel()
	{
		// The race runs at difficulty 2, so the best position is stored under the pair (level 1,
		// difficulty 2).
		StartRace("cars", "i Difficulty 2");
		Run(s_winningDrive);
		string results = Run("wait 12", "screen");
		Assert.Contains("YOU ARE [#77E036]1/4", results);
		Assert.Contains("+3000", results);
		Assert.Contains("nextButton: NEXT LEVEL", results);
		Assert.True(CEGameManager.GetMoney() > 3000f);
		Assert.Equal(1, CEGameManager.GetLevelBestPositionPerDifficulty(1, 2));
		Assert.True(CEGameManager.GetLevelBestTime(1) < 20000);
		Assert.False(CEGameManager.IsLevelLocked(2));
		Run("click nextButton", "wait 4");
		Assert.Equal(2, Singleton<CESceneManager>.Instance.GetTrackIdx());
		Assert.NotNull(GameObject.Find("World2(Clone)"));
	}

	[Fact]
	public void J19TheRaceMusicPlaysInTheRaceAndTheMenuMusicComesBack()
	{
		StartRace("cars");
		Assert.Contains("Sound: RaceMusic", string.Join("\n", m_lines));
		Assert.Contains("Sound: MenuMusic", Run("click buttonsButton", "wait 4", "key Escape", "click pauseQuitButton", "wait 2"));
	}

	[Fact]
	public void J20DecorationsAreHiddenBelowTheirQualityAndMergedAtIt()
	{
		// At quality 0 the tree is inactive and no merged mesh is made. At quality 2 the merged
		// vertex count equals the sum over all displayers. Vertex 3 of the second displayer, taken
		// to world space, must appear in the merged mesh. This shows the merged vertices are in
		// world coordinates, and the source renderers are turned off.
		StartRace("cars", "i Quality 0");
		Assert.False(GameObject.Find("World1(Clone)").transform.FindChild("Tree0").gameObject.activeSelf);
		Assert.Null(GameObject.Find("MergedMesh0"));

		StartRace("cars", "i Quality 2");
		MeshFilter[] trees = Object.FindObjectsOfType(typeof(CETrackRendererDisplayer)).Select(d => ((Component)d).GetComponent<MeshFilter>()).ToArray();
		Vector3[] merged = GameObject.Find("MergedMesh0").GetComponent<MeshFilter>().sharedMesh.vertices;
		Assert.True(trees.Length > 1);
		Assert.Equal(trees.Sum(t => t.sharedMesh.vertices.Length), merged.Length);
		Assert.Contains(trees[1].transform.TransformPoint(trees[1].sharedMesh.vertices[3]), merged);
		Assert.All(trees, t => Assert.False(t.GetComponent<MeshRenderer>().enabled));
	}

	/// <summary>On both button sets, a steer pressed again just after a drift's end (inside the re-drift window) brakes for the drift on every frame.</summary>
	[Fact]
	public void J13BASteerPressedAgainJustAfterADriftKeepsTheDriftBrakeOn()
	{
		// On BUTTONS_3 the steer buttons end in "2", and on BUTTONS they end in "3". Each of the
		// four cases holds steer for 0.44 s, releases for 0.1 s and presses again. Frames are then
		// stepped one at a time so that a single frame without braking fails with its case and
		// frame number.
		foreach (int input in new[] { (int)CEOptionsManager.InputTypes.BUTTONS_3, (int)CEOptionsManager.InputTypes.BUTTONS })
			foreach (string side in new[] { "right", "left" })
			{
				StartRace("cars", "i hasPlayed 1", "i Input " + input);
				Run("wait 15");
				UIButton steer = GameObject.Find(side + "Button" + (input == (int)CEOptionsManager.InputTypes.BUTTONS_3 ? "2" : "3")).GetComponent<UIButton>();
				CEVehicleCommand command = Player().GetBehaviour().CarCommand;
				steer.SetPressed(true);
				Run("wait 0.44");
				Assert.True(command.isBraking);
				steer.SetPressed(false);
				Run("wait 0.1");
				steer.SetPressed(true);
				for (int frame = 0; frame < 4; frame++)
				{
					EngineHost.Frame();
					Assert.True(command.isBraking, input + " " + side + " frame " + frame);
				}
			}
	}

	/// <summary>Each loader draws every AI car for opponents left to chance, the last one included, so as many such opponents as AI cars all get one.</summary>
	[Fact]
	public async System.Threading.Tasks.Task J10AOpponentsLeftToChanceTakeEveryAICar()
	{
		foreach (string game in new[] { "cars", "formula", "boats", "motos" })
		{
			Start(game);
			Run("wait 9", "click playButton");
			// An opponentCarInfoIndex of -1 leaves the car choice to chance for all of level 1's
			// opponents.
			foreach (CEGameManager.OpponentInfo opponent in Singleton<CEGameManager>.Instance.GetLevelInfo(1).opponents)
				opponent.opponentCarInfoIndex = -1;
			// The draw loops on a thread of its own, so a draw that never ends fails here rather than hanging the run.
			System.Threading.Tasks.Task load = System.Threading.Tasks.Task.Run(() => Run("click levelTile", "wait 0.1"));
			Assert.True(load == await System.Threading.Tasks.Task.WhenAny(load, System.Threading.Tasks.Task.Delay(30000)), game + ": the race never loaded");
			// Names are cut at the first "(" and sorted, so the order in which the cars were
			// spawned does not matter.
			string[] opponents = Object.FindObjectsOfType(typeof(CEAIVehicleController)).Cast<CEAIVehicleController>().Select(c => c.name.Substring(0, c.name.IndexOf('('))).OrderBy(n => n).ToArray();
			Assert.Equal(new[] { "Opponent1", "Opponent2", "Opponent3" }, opponents);
		}
	}

	/// <summary>A car without a sound effects manager still ends its race, and the results follow.</summary>
	[Fact]
	public void J17AACarWithoutASoundEffectsManagerEndsTheRace()
	{
		StartRace("cars");
		foreach (CEVehicle car in Object.FindObjectsOfType(typeof(CEVehicle)).Cast<CEVehicle>())
			SetField(car, "m_soundFxManager", null);
		Run(s_winningDrive);
		string results = Run("wait 12", "screen");
		Assert.DoesNotContain("Exception", string.Join("\n", m_lines));
		Assert.Contains("YOU ARE [#77E036]1/4", results);
	}
}

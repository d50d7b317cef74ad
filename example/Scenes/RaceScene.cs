// Scene 2: the car race (track manager, HUD, touch controls, cameras, managers, pause, countdown, minimap, effects)
// and, through Register, every prefab the race loads.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	/// <summary>
	/// Register fills Resources with the variant's vehicles, the track and the race GUI. Build then
	/// creates the race hierarchy and hands the layer numbers below to the physics manager.
	/// </summary>
	public static class RaceScene
	{
		/// <summary>
		/// CEVehiclePhysicsManager receives these four layers together with the start trigger
		/// layer.
		/// </summary>
		public const int C_ROAD_LAYER = 9;
		public const int C_WALL_LAYER = 10;
		public const int C_CAR_BODY_LAYER = 12;
		public const int C_CAR_WHEEL_LAYER = 13;
		/// <summary>The start trigger's layer, which CEStartTriggerDetector also gives the car bodies.</summary>
		public const int C_START_TRIGGER_LAYER = 14;
		/// <summary>
		/// This is a panel index for the pause panel, not a layer. Sharing the value 10 with
		/// C_WALL_LAYER has no meaning.
		/// </summary>
		public const int C_PAUSE_PANEL = 10;

		// The steering controls each input configuration shows (CEOptionsManager.InputTypes order).
		const int LEFT2 = 1, RIGHT2 = 2, LEFT3 = 4, RIGHT3 = 8, BRAKE = 16, STICK = 32;

		public static void Register()
		{
			// As in the menu, any unknown or null variant registers the plain cars.
			switch (Game.Variant)
			{
				case "formula": FormulaPrefabs.Register(); break;
				case "motos": MotoPrefabs.Register(); break;
				case "boats": BoatPrefabs.Register(); break;
				default: VehiclePrefabs.Register(); break;
			}
			TrackPrefabs.Register();
			RaceGuiPrefabs.Register();
		}

		public static void Build()
		{
			GameObject race = Obj("Race");

			GameObject managers = Obj("Managers", race);
			managers.AddComponent<TCCharacsCalculator>();
			managers.AddComponent<CEVehicleSimplePathfindingManager>();
			// One field type is set: grass, which gives a throttle handicap of 0.6 and a brake
			// force of 100.
			managers.AddComponent<CEVehiclePhysicsManager>().With(
				"m_roadLayer", C_ROAD_LAYER, "m_wallLayer", C_WALL_LAYER, "m_carBodyLayer", C_CAR_BODY_LAYER,
				"m_carWheelLayer", C_CAR_WHEEL_LAYER, "m_startTriggerLayer", C_START_TRIGGER_LAYER,
				"m_fieldsType", new[] { New<CEVehiclePhysicsManager.FieldsType>("material", new PhysicMaterial("Grass"), "throttleHandicap", 0.6f, "brakeForce", 100f) });
			// Skidmarks are made from a prefab built by this delegate.
			managers.AddComponent<CESkidmarkManager>().m_skidmarkPrefab = EngineHost.NewPrefab(() => {
				GameObject skidmarks = new GameObject("Skidmarks");
				skidmarks.AddComponent<CESkidmark>();
				return skidmarks;
			});
			managers.AddComponent<NCRulesManager>();
			managers.AddComponent<InputsManager>();
			managers.AddComponent<CEMeshMergeManager>();

			GameObject hud = Obj("HUD", race);
			hud.AddComponent<CEInGameHUD>().With(
				"m_needle", Add<CESpeedNeedle>("speedNeedle", hud),
				"m_speedText", Text("speedText", hud),
				"m_speedUnitsText", Text("speedUnitsText", hud, "km/h"),
				"m_positionText", Text("positionText", hud),
				"m_lapNumberText", Text("lapText", hud),
				"m_wrongWayText", Text("wrongWayText", hud, "WRONG WAY"),
				"m_collectibleText", Text("coinsText", hud));

			GameObject uiCamera = Obj("UICamera", race);
			uiCamera.transform.position = new Vector3(0f, 0f, -10f);
			uiCamera.AddComponent<Camera>().With("orthographic", true);
			uiCamera.AddComponent<CEGameCameraUI>();

			GameObject buttons = Obj("Buttons", race);
			// The order is the bit order of the masks above. Control i answers to bit 1 << i, so
			// leftButton2 is LEFT2 (1) and stick is STICK (32). Reordering the array changes which
			// control each configuration shows.
			GameObject[] controls = {
				Zone("leftButton2", buttons), Zone("rightButton2", buttons), Zone("leftButton3", buttons), Zone("rightButton3", buttons),
				Zone("brakeButton", buttons), Obj("stick", buttons) };
			// The stick's four direction zones are its children and are handed to the
			// AnalogicStick.
			controls[5].AddComponent<AnalogicStick>().With("m_leftZone", Zone("stickLeft", controls[5]).GetComponent<EZGuiInputZone>(),
				"m_rightZone", Zone("stickRight", controls[5]).GetComponent<EZGuiInputZone>(),
				"m_upZone", Zone("stickUp", controls[5]).GetComponent<EZGuiInputZone>(),
				"m_downZone", Zone("stickDown", controls[5]).GetComponent<EZGuiInputZone>());
			// The pause control: placed at the top left by its viewport position.
			GameObject home = Zone("homeButton", buttons);
			home.AddComponent<EZScreenPlacementViewport>().m_viewportPlacement = new Vector3(0.05f, 0.9f, 0f);
			// These are four positions along the bottom of the screen at 15% height: x = 0.1,
			// 0.25, 0.75 and 0.9.
			Vector3 low = new Vector3(0.1f, 0.15f, 0f), lowNext = new Vector3(0.25f, 0.15f, 0f), highNext = new Vector3(0.75f, 0.15f, 0f), high = new Vector3(0.9f, 0.15f, 0f);
			// The fourth configuration places the shown controls in index order: left3 at 0.1,
			// right3 at 0.25, brake at 0.9. The fifth places left3 at 0.75, right3 at 0.9, brake
			// at 0.1. The last moves none.
			buttons.AddComponent<CEGameButtonsManager>().With(
				"m_configs", new[] {
					Config(controls, BRAKE),
					Config(controls, STICK),
					Config(controls, LEFT2 | RIGHT2 | BRAKE),
					Config(controls, LEFT3 | RIGHT3 | BRAKE, low, lowNext, high),
					Config(controls, LEFT3 | RIGHT3 | BRAKE, highNext, high, low),
					Config(controls, LEFT3 | RIGHT3 | BRAKE) },
				"m_leftButton2", Zone(controls[0]), "m_rightButton2", Zone(controls[1]),
				"m_leftButton3", Zone(controls[2]), "m_rightButton3", Zone(controls[3]),
				"m_brakeButton", Zone(controls[4]),
				"m_analogicStick", controls[5].GetComponent<AnalogicStick>(),
				"m_homeButton", Zone(home),
				"m_turboButton", Zone(Zone("turboButton", buttons, "0")),
				"m_rearViewButton", Zone(Zone("rearViewButton", buttons)),
				"m_cameraViewButton", Zone(Zone("cameraViewButton", buttons)));

			GameObject gameCamera = Obj("GameCamera", race);
			// The MainCamera tag is what Unity's Camera.main looks up.
			gameCamera.tag = "MainCamera";
			gameCamera.AddComponent<Camera>();
			gameCamera.AddComponent<AudioListener>();
			GameObject speedFx = Obj("SpeedFx", gameCamera);
			ParticleSystem speedParticles = speedFx.AddComponent<ParticleSystem>();
			speedFx.AddComponent<CECarFxSpeed>().Set("m_velocityFx", new[] { New<CEVelocityFX>("particleSystem", speedParticles) });
			// There are two views: one with default parameters, and one at height 2.5, distance 7
			// and angle 15. The speed particles are listed so that rear view can stop them.
			gameCamera.AddComponent<CEGameCamera>().With(
				"m_viewsParameters", new[] { New<CEGameCamera.CameraViewParameters>(), New<CEGameCamera.CameraViewParameters>("height", 2.5f, "distance", 7f, "angle", 15f) },
				"m_cameraDistances", New<CEGameCamera.CameraDistances>(),
				"m_changeCameraDistance", true,
				"m_useFog", true,
				"m_particlesToStopForRearview", new[] { speedFx.GetComponent<CECarFxSpeed>() });

			GameObject countDown = Obj("CountDown", race);
			// The particles are given in countdown order: 3, 2, 1, then Go.
			countDown.AddComponent<CEFxRaceCountDown>().Set("m_particles", new[] { Particles("Count3", countDown), Particles("Count2", countDown), Particles("Count1", countDown), Particles("CountGo", countDown) });

			GameObject minimap = Obj("Minimap", race);
			UIButton minimapLine = Button("minimapLine", minimap);
			minimapLine.height = 4f;
			minimap.AddComponent<CEStraightMinimap>().With(
				"m_lineButton", minimapLine,
				"m_playerIconPrefab", EngineHost.NewPrefab(() => new GameObject("PlayerIcon").AddComponent<CEMinimapIcon>().gameObject),
				"m_opponentIconPrefab", EngineHost.NewPrefab(() => new GameObject("OpponentIcon").AddComponent<CEMinimapIcon>().gameObject));

			GameObject trackManager = Obj("TrackManager", race);
			// The track manager receives the countdown and the minimap here. The variant adds its
			// loader, track info and vehicle path just after.
			CETrackManager track = trackManager.AddComponent<CETrackManager>().With(
				"m_countDown", countDown.GetComponent<CEFxRaceCountDown>(),
				"m_lineMinimap", minimap.GetComponent<CEStraightMinimap>());
			// The variant's own parts: its vehicle loader (and additional data), its track info and its vehicles' path.
			switch (Game.Variant)
			{
				case "formula": FormulaPrefabs.AddTo(managers, track); break;
				case "motos": MotoPrefabs.AddTo(managers, track); break;
				case "boats": BoatPrefabs.AddTo(managers, track); break;
				default: VehiclePrefabs.AddTo(managers, track); break;
			}

			GameObject endRaceFx = Obj("EndRaceFx", race);
			endRaceFx.AddComponent<CEEndRaceFx>().With(
				"m_fx", new[] { Particles("Fireworks", endRaceFx) },
				"m_soundClips", new[] { Clip("Fireworks") },
				"m_soundVolumes", new[] { 1f });

			GameObject panels = Obj("Panels", race);
			panels.AddComponent<UIPanelManager>();
			// The pause panel carries C_PAUSE_PANEL as its UIPanel index under the race's own
			// panel manager.
			GameObject pause = Obj("PausePanel", panels);
			pause.AddComponent<UIPanel>().index = C_PAUSE_PANEL;
			pause.AddComponent<CEPausePanel>().With(
				"m_resumeButton", Button("pauseResumeButton", pause, "RESUME"),
				"m_retryButton", Button("pauseRetryButton", pause, "RETRY"),
				"m_quitButton", Button("pauseQuitButton", pause, "QUIT"),
				"m_muteButton", Toggle("pauseMuteToggle", pause, 2),
				"m_vibrationsToggleButton", Toggle("pauseVibrationsToggle", pause, 2),
				"m_inputTypeButton", Toggle("pauseInputTypeToggle", pause, 6),
				"m_displayControlsButton", Button("pauseControlsButton", pause, "CONTROLS"));

			GameObject controlsPopup = Obj("ControlsPopup", race);
			GameObject content = Obj("controlsContent", controlsPopup);
			Text("controlsText", content, "Hold left or right to steer, brake to slow down, turbo to boost");
			controlsPopup.AddComponent<CEControlsPopup>().With("m_content", content, "m_closeButton", Button("controlsCloseButton", content, "CLOSE"));

			GameObject loading = Obj("LoadingPopup", race);
			loading.transform.position = new Vector3(20f, 0f, 0f);
			UIButton wheel = Button("loadingWheel", loading, "Loading...");
			// The wheel starts hidden. CELoadingPopup receives its CERotatingButton.
			wheel.Hide(true);
			loading.AddComponent<CELoadingPopup>().Set("m_rotatingButton", wheel.gameObject.AddComponent<CERotatingButton>());

			race.SetActive(true);
		}

		/// <summary>A touch zone: a button and the game's input zone reading it.</summary>
		static GameObject Zone(string name, GameObject parent, string label = "")
		{
			// By default the label is empty. The turbo zone is the one created here with the label
			// "0".
			GameObject zone = Button(name, parent, label).gameObject;
			zone.AddComponent<EZGuiInputZone>();
			return zone;
		}

		/// <summary>
		/// This gives the zone's EZGuiInputZone. Objects made by the other overload always carry
		/// one.
		/// </summary>
		static EZGuiInputZone Zone(GameObject zone)
		{
			return zone.GetComponent<EZGuiInputZone>();
		}

		/// <summary>Shows the controls in the mask, hides the others; the viewport places, when given, go to the shown ones in order.</summary>
		static CEGameButtonsManager.ConfigInfo Config(GameObject[] controls, int mask, params Vector3[] places)
		{
			// Every control gets an entry, so a hidden control is still listed, with isEnabled
			// false.
			CEGameButtonsManager.ButtonInfo[] infos = new CEGameButtonsManager.ButtonInfo[controls.Length];
			// shown counts the enabled controls met so far and picks the next place.
			for (int i = 0, shown = 0; i < controls.Length; i++)
			{
				bool on = (mask & (1 << i)) != 0;
				// If there are fewer places than shown controls, the extra controls keep their
				// position. Places beyond the shown count are never used.
				bool place = on && shown < places.Length;
				// A control that is not placed gets Vector3.zero, which is unused because
				// rePositionButton is false.
				infos[i] = New<CEGameButtonsManager.ButtonInfo>("isEnabled", on, "button", controls[i], "rePositionButton", place, "viewportPosition", place ? places[shown] : Vector3.zero);
				if (on)
					shown++;
			}
			return New<CEGameButtonsManager.ConfigInfo>("buttons", infos);
		}
	}
}

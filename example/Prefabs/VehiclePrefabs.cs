// The race cars: the player's car and the opponents' cars, loaded from Resources by the track manager.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class VehiclePrefabs
	{
		/// <summary>CETrackManager.m_vehicleResourcesPath in the race scene.</summary>
		public const string C_PATH = "Cars/";
		/// <summary>Where the car rests on its springs above the road.</summary>
		public const float C_REST_HEIGHT = 0.37f;
		const float C_WHEEL_RADIUS = 0.35f;
		static readonly string[] s_wheels = { "FL", "FR", "RL", "RR" };

		public static void Register()
		{
			RegisterVehicles(C_PATH, Car);
		}

		/// <summary>The player's vehicle and the three opponents' under path, each made by vehicle(name, isPlayer).</summary>
		internal static void RegisterVehicles(string path, System.Func<string, bool, GameObject> vehicle)
		{
			Resources.Register(path + "Player", EngineHost.NewPrefab(() => vehicle("Player", true)));
			for (int i = 1; i <= 3; i++)
			{
				int n = i;
				Resources.Register(path + "Opponent" + n, EngineHost.NewPrefab(() => vehicle("Opponent" + n, false)));
			}
		}

		/// <summary>
		/// Garage preview n in place of the menu's car preview: its first child, named body, is the renderer its material
		/// loader dresses (and where a loader seats a pilot or rider).
		/// </summary>
		internal static void RegisterPreview(int n, string name, string body)
		{
			Resources.Register("Cars Preview/Preview" + n, EngineHost.NewPrefab(() => {
				GameObject preview = new GameObject(name + n);
				preview.AddComponent<CEMaterialLoader>().m_renderers = new Renderer[] { Add<MeshRenderer>(body, preview) };
				return preview;
			}));
		}

		/// <summary>The cars' loader on the menu's or the race's managers: it makes the garage previews and the race's cars.</summary>
		public static void AddLoader(GameObject managers)
		{
			managers.AddComponent<TCCarLoader>();
		}

		/// <summary>The cars' loader and track info in the race scene.</summary>
		public static void AddTo(GameObject managers, CETrackManager track)
		{
			AddLoader(managers);
			track.With("m_vehicleResourcesPath", C_PATH, "m_gameSpecificInfo", track.gameObject.AddComponent<TCTrackInfo>());
		}

		/// <summary>A car body on four wheel colliders; its body box is the collider that meets the start line and the coins.</summary>
		internal static GameObject Car(string name, bool isPlayer)
		{
			GameObject car = new GameObject(name);
			car.AddComponent<Rigidbody>().With("mass", 1000f, "drag", 0.05f, "angularDrag", 0.5f);

			GameObject body = Obj("Body", car);
			body.transform.localPosition = new Vector3(0f, 0.4f, 0f);
			body.AddComponent<BoxCollider>().size = new Vector3(1.8f, 0.6f, 4f);
			MeshRenderer bodyRenderer = body.AddComponent<MeshRenderer>();
			body.AddComponent<CEStartTriggerDetector>();

			Transform[] graphics = new Transform[4];
			ParticleSystem[] smokes = new ParticleSystem[4];
			Vector3[] wheelPositions = new Vector3[4];
			for (int i = 0; i < 4; i++)
			{
				wheelPositions[i] = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0f, i < 2 ? 1.3f : -1.3f);
				// The behaviour turns each wheel's own pivot to show the steering.
				GameObject pivot = Obj("Pivot" + s_wheels[i], car);
				pivot.transform.localPosition = wheelPositions[i];
				graphics[i] = Obj("Wheel" + s_wheels[i], pivot).transform;
				graphics[i].localPosition = Vector3.zero; // Obj kept its world position: put it on its pivot
				Add<WheelCollider>("Wheel" + s_wheels[i] + "Collider", car).radius = C_WHEEL_RADIUS;
				smokes[i] = Particles("Smoke" + s_wheels[i], car);
			}
			Transform centerOfMass = Obj("CenterOfMass", car).transform;
			ParticleSystem shock = Particles("ShockFx", car);

			CEVehicle vehicle = car.AddComponent<CEVehicle>();
			CECarBehaviour behaviour = car.AddComponent<CECarBehaviour>().With(
				"m_gearsInfo", New<CEGearsInfo>(
					"m_gears", new[] { Gear(60f), Gear(110f), Gear(150f) },
					"m_turnCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.4f)),
					"m_maxTurnDegrees", 25f),
				"m_frontWheels", new[] { graphics[0], graphics[1] },
				"m_rearWheels", new[] { graphics[2], graphics[3] },
				"m_vehicleFxInfo", New<VehicleFxInfo>("shockParticles", shock, "shockParticlesTransform", shock.transform, "shockSoundIdx", 1),
				"m_brakeInfo", New<BrakeInfo>("m_brakeForceMultiplier", 150f, "m_minBrakeForce", 500f, "m_turnMuliplier", 1.5f),
				"m_driftInfo", New<DriftInfo>(),
				"m_turboInfo", New<TurboInfo>("soundIdx", 0, "turboDuration", 2f, "instantBoost", 10f),
				"m_turboFx", new[] { Particles("TurboFx", car) },
				"m_shockLayers", (LayerMask)(1 << RaceScene.C_START_TRIGGER_LAYER),
				"m_carFxInfo", New<CarFxInfo>("skidmarkSmokeFL", smokes[0], "skidmarkSmokeFR", smokes[1], "skidmarkSmokeRL", smokes[2], "skidmarkSmokeRR", smokes[3]),
				"m_centerOfMass", centerOfMass,
				"m_suspensionInfo", New<CESuspensionInfo>("m_suspensionRange", 0.1f, "m_suspensionDamper", 4000f, "m_susprensionSpringFront", 30000f, "m_suspensionSpringRear", 30000f),
				"m_useRigidbodyConstraints", true,
				"m_mainBodyCollider", body);

			car.AddComponent<CECarPhysicsComponent>().Set("m_applyRotationReduction", false);
			Drive(vehicle, behaviour, isPlayer, new Vector2(1.8f, 4f), bodyRenderer, wheelPositions);
			// Only the player's engine is heard: an opponent's loops would fill the output.
			car.AddComponent<CECarSoundManager>().With(
				"m_soundD", isPlayer ? Clip("EngineLow") : null,
				"m_skidSound", isPlayer ? Clip("Skid") : null);
			return car;
		}

		/// <summary>
		/// The driver (the player's controls or the AI), the material loader and the sound effects of a vehicle of that
		/// size, and the vehicle's links to them and to its behaviour.
		/// </summary>
		internal static void Drive(CEVehicle vehicle, CEIVehicleBehaviour behaviour, bool isPlayer, Vector2 size, Renderer body, Vector3[] wheels)
		{
			GameObject go = vehicle.gameObject;
			CEIVehicleController controller;
			if (isPlayer)
			{
				controller = go.AddComponent<CEVehicleControllerPlayer>();
				go.AddComponent<CEPlayerCollisionsManager>();
			}
			else
			{
				go.AddComponent<CEPathfindingComponent>();
				controller = go.AddComponent<CEAIVehicleController>().With(
					"m_carSize", size,
					"m_collisionUsedLayers", (LayerMask)(1 << RaceScene.C_START_TRIGGER_LAYER),
					"m_proximityMinSqrDistance", 100f);
			}
			CEMaterialLoader materialLoader = go.AddComponent<CEMaterialLoader>();
			materialLoader.m_renderers = new Renderer[] { body };
			vehicle.With(
				"m_behaviour", behaviour,
				"m_carController", controller,
				"m_materialLoader", materialLoader,
				"m_soundFxManager", go.AddComponent<CEVehicleSoundFxManager>().With(
					"m_sounds", new[] { Clip("Turbo"), Clip("Shock") },
					"m_soundName", new[] { "Turbo", "Shock" },
					"m_soundVolumes", new[] { 1f, 1f }),
				"m_geometryInfo", New<GeometryInfo>("m_wheelsLocalPosition", wheels, "m_vehicleSize", size));
		}

		/// <summary>
		/// The slipstream behind another vehicle (a throttle boost from 1.1 at 15 m to 1.3 touching, and its effect) and the
		/// speed effect of a moto or a boat: its behaviour's fields.
		/// </summary>
		internal static object[] SlipstreamAndSpeedFx(GameObject vehicle)
		{
			GameObject aspiration = Obj("AspirationFx", vehicle);
			ParticleSystem speed = Particles("SpeedFx", vehicle);
			return new object[] {
				"m_useAspiration", true,
				"m_aspirationInfo", New<AspirationInfo>("minDistanceForAspiration", 15f, "minAspirationCoef", 1.1f, "maxAspirationCoef", 1.3f,
					"aspirationFx", aspiration.AddComponent<CEAspirationFX>().With("m_particles", new[] { Particles("AspirationParticles", aspiration) })),
				"m_speedFx", speed.gameObject.AddComponent<CECarFxSpeed>().With("m_velocityFx", new[] { New<CEVelocityFX>("particleSystem", speed) }) };
		}

		/// <summary>A gear up to maxSpeed km/h whose torque fades from 900 to 630 across it.</summary>
		static CEGearsInfo.Gear Gear(float maxSpeed)
		{
			return New<CEGearsInfo.Gear>("maxGearSpeed", maxSpeed, "torque", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.7f)), "torqueMultiplier", 900f);
		}
	}
}

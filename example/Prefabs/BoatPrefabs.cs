// The boat race: the player's and the opponents' boats, loaded from Resources by the track manager, and the garage's boat previews.
// A boat floats on what its downward ray meets on the road layer: the track parts (the course's water, no field type)
// and the world's ground (its Grass material: the banks, off the course). Its track info is TFTrackInfo, the one whose
// generation the boat loader follows (grid slot at random, opponents scaled by difficulty) and whose shop label fits a boat.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class BoatPrefabs
	{
		/// <summary>CETrackManager.m_vehicleResourcesPath in the race scene.</summary>
		public const string C_PATH = "Boats/";

		public static void Register()
		{
			VehiclePrefabs.RegisterVehicles(C_PATH, Boat);
			for (int n = 1; n <= 3; n++)
				VehiclePrefabs.RegisterPreview(n, "BoatPreview", "HullMesh");
		}

		/// <summary>The vehicle loader (and what it reads) on the menu's or the race's managers: it makes the garage previews and the race's vehicles.</summary>
		public static void AddLoader(GameObject managers)
		{
			managers.AddComponent<TBVehicleLoader>();
		}

		/// <summary>The boat race' loader, track info and vehicles' path in the race scene.</summary>
		public static void AddTo(GameObject managers, CETrackManager track)
		{
			AddLoader(managers);
			track.With("m_vehicleResourcesPath", C_PATH, "m_gameSpecificInfo", track.gameObject.AddComponent<TFTrackInfo>());
		}

		/// <summary>
		/// A hull (the body box that meets the start line, the coins and the others) floating on the springs of CEBoatBehaviour;
		/// its renderers bob, roll and lean apart from the body.
		/// </summary>
		static GameObject Boat(string name, bool isPlayer)
		{
			GameObject boat = new GameObject(name);
			boat.AddComponent<Rigidbody>().With("mass", 800f, "angularDrag", 3f);

			GameObject hull = Obj("Hull", boat);
			hull.transform.localPosition = new Vector3(0f, 0.45f, 0f);
			hull.AddComponent<BoxCollider>().size = new Vector3(1.8f, 0.6f, 4.5f);
			hull.AddComponent<CEStartTriggerDetector>();
			Transform renderers = Obj("Renderers", boat).transform;
			MeshRenderer hullMesh = Add<MeshRenderer>("HullMesh", renderers.gameObject);
			Transform centerOfMass = Obj("CenterOfMass", boat).transform;
			ParticleSystem shock = Particles("ShockFx", boat);
			ParticleSystem wake = Particles("WakeFx", boat);

			CEVehicle vehicle = boat.AddComponent<CEVehicle>();
			CEBoatBehaviour behaviour = boat.AddComponent<CEBoatBehaviour>().With(
				"m_gearsInfo", New<CEGearsInfo>(
					"m_gears", new[] { Gear(50f), Gear(100f), Gear(150f) },
					"m_turnCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.8f)),
					"m_maxTurnDegrees", 25f),
				"m_frontWheels", new Transform[0],
				"m_rearWheels", new Transform[0],
				"m_vehicleFxInfo", New<VehicleFxInfo>("shockParticles", shock, "shockParticlesTransform", shock.transform, "shockSoundIdx", 1),
				"m_brakeInfo", New<BrakeInfo>("m_brakeForceMultiplier", 60f, "m_minBrakeForce", 100f, "m_turnMuliplier", 1.5f),
				// Its behaviour reads the drift speed in m/s (the car's converts it from km/h): 11 m/s is the 40 km/h of the default.
				"m_driftInfo", New<DriftInfo>("m_minSpeedToDrift", 11f),
				"m_turboInfo", New<TurboInfo>("soundIdx", 0, "turboDuration", 2f, "instantBoost", 8f),
				"m_turboFx", new[] { Particles("TurboFx", boat) },
				"m_shockLayers", (LayerMask)(1 << RaceScene.C_START_TRIGGER_LAYER),
				"m_useSkidmarks", false,
				"m_renderers", renderers,
				"m_centerOfMass", centerOfMass,
				"m_power", 500f,
				"m_maxAngularVelocityBase", 2.5f,
				"m_useConstantHeight", true,
				"m_heightFromRoad", 0.15f,
				"m_velocityFX", new[] { New<CEVelocityFX>("particleSystem", wake) },
				"m_rendererMoveInfo", New<BoatRendererMoveInfo>("maxRotationSpeed", new Vector3(-20f, 0f, 10f), "rotationVelocityCoefs", new Vector3(1f, 0f, 1f), "lateralRotationFreq", 0.05f),
				"m_mainBodyCollider", hull).With(VehiclePrefabs.SlipstreamAndSpeedFx(boat));

			VehiclePrefabs.Drive(vehicle, behaviour, isPlayer, new Vector2(1.8f, 4.5f), hullMesh, new Vector3[0]);
			// Only the player's outboard is heard: an opponent's loop would fill the output.
			boat.AddComponent<CESimpleVehicleSoundManager>().With("m_engineSoundClip", isPlayer ? Clip("Outboard") : null, "m_engineSoundVolume", 1f);

			return boat;
		}

		/// <summary>A gear up to maxSpeed km/h whose thrust fades to 60% across it.</summary>
		static CEGearsInfo.Gear Gear(float maxSpeed)
		{
			return New<CEGearsInfo.Gear>("maxGearSpeed", maxSpeed, "torque", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.6f)), "torqueMultiplier", 1f);
		}
	}
}

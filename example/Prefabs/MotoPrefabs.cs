// The moto race: the player's and the opponents' motos hovering on their ground raycast, their riders (male and female,
// with the lean animations), and the garage previews, loaded from Resources by the track manager and the garage.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class MotoPrefabs
	{
		/// <summary>CETrackManager.m_vehicleResourcesPath in the race scene.</summary>
		public const string C_PATH = "Motos/";
		/// <summary>The rider's clips in CEMotoBehaviourRaycast.AnimToPlay order.</summary>
		static readonly string[] s_riderClips = { "Sit", "LeanLeft", "LeanLeftBack", "LeanRight", "LeanRightBack" };
		static GameObject s_male, s_female;

		/// <summary>The motos, the riders the additional data holds, and the garage previews in place of the menu's car previews.</summary>
		public static void Register()
		{
			s_male = EngineHost.NewPrefab(() => Rider("MaleRider"));
			s_female = EngineHost.NewPrefab(() => Rider("FemaleRider"));
			VehiclePrefabs.RegisterVehicles(C_PATH, Moto);
			for (int n = 1; n <= 3; n++)
				VehiclePrefabs.RegisterPreview(n, "MotoPreview", "Seat");
		}

		/// <summary>The moto loader and the riders' data, on the menu's or the race's managers: it makes the garage previews and the race's motos.</summary>
		public static void AddLoader(GameObject managers)
		{
			// Riders by buyable vehicle (the player's) and by opponent moto.
			managers.AddComponent<TMVehiclesAddtionalData>().With(
				"m_arePlayablePilotsMale", new[] { true, false, true },
				"m_areOpponentsPilotsMale", new[] { false, true, true },
				"m_malePrefab", s_male, "m_femalePrefab", s_female);
			managers.AddComponent<TMMotoLoader>().m_pilotPosition = new Vector3(0f, 0.7f, -0.2f);
		}

		/// <summary>The moto race' loader, track info and vehicles' path in the race scene.</summary>
		public static void AddTo(GameObject managers, CETrackManager track)
		{
			AddLoader(managers);
			track.With("m_vehicleResourcesPath", C_PATH, "m_gameSpecificInfo", track.gameObject.AddComponent<TMTrackInfo>());
		}

		/// <summary>
		/// A moto whose origin hovers a few centimetres over the road (no wheel colliders: the behaviour casts a ray
		/// down and pushes the body up); its visible parts lean under "Renderers", where the loader seats the rider.
		/// </summary>
		static GameObject Moto(string name, bool isPlayer)
		{
			GameObject moto = new GameObject(name);
			moto.AddComponent<Rigidbody>().With("mass", 200f, "angularDrag", 2f);

			GameObject body = Obj("Body", moto);
			body.transform.localPosition = new Vector3(0f, 0.6f, 0f);
			body.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 2f);
			body.AddComponent<CEStartTriggerDetector>();

			Transform renderers = Obj("Renderers", moto).transform;
			MeshRenderer bodyRenderer = Add<MeshRenderer>("Frame", renderers.gameObject);
			Transform front = Wheel("Front", renderers, 0.8f), rear = Wheel("Rear", renderers, -0.8f);
			Transform centerOfMass = Obj("CenterOfMass", moto).transform;
			centerOfMass.localPosition = new Vector3(0f, -0.3f, 0f);
			ParticleSystem shock = Particles("ShockFx", moto);

			CEVehicle vehicle = moto.AddComponent<CEVehicle>();
			CEMotoBehaviourRaycast behaviour = moto.AddComponent<CEMotoBehaviourRaycast>().With(
				"m_gearsInfo", New<CEGearsInfo>(
					"m_gears", new[] { Gear(50f), Gear(100f), Gear(150f) },
					"m_turnCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)),
					"m_maxTurnDegrees", 25f),
				// The player's moto pulls harder than the opponents' (which get the AI acceleration bonus); the grip holds
				// the motos on their line at the track's corner speeds; the body leans 60 degrees a second.
				"m_power", isPlayer ? 320f : 250f,
				"m_minSpeedCarGrip", 150f,
				"m_maxSpeedCarGrip", 150f,
				"m_visualRotationSpeed", 60f,
				"m_frontWheels", new[] { front },
				"m_rearWheels", new[] { rear },
				"m_renderers", renderers,
				"m_centerOfMass", centerOfMass,
				"m_motoFxInfo", New<MotoFxInfo>("skidmarkSmokeFront", Particles("SmokeFront", moto), "skidmarkSmokeRear", Particles("SmokeRear", moto)),
				"m_vehicleFxInfo", New<VehicleFxInfo>("shockParticles", shock, "shockParticlesTransform", shock.transform, "shockSoundIdx", 1),
				"m_brakeInfo", New<BrakeInfo>("m_brakeForceMultiplier", 1500f, "m_minBrakeForce", 500f, "m_stopMovingSpeed", 1f, "m_turnMuliplier", 1.5f),
				// Its behaviour reads the drift speed in m/s (the car's converts it from km/h): 11 m/s is the 40 km/h of the default.
				"m_driftInfo", New<DriftInfo>("m_minSpeedToDrift", 11f),
				"m_turboInfo", New<TurboInfo>("soundIdx", 0, "turboDuration", 2f, "instantBoost", 10f),
				"m_turboFx", new[] { Particles("TurboFx", moto) },
				"m_shockLayers", (LayerMask)(1 << RaceScene.C_START_TRIGGER_LAYER),
				"m_mainBodyCollider", body).With(VehiclePrefabs.SlipstreamAndSpeedFx(moto));

			VehiclePrefabs.Drive(vehicle, behaviour, isPlayer, new Vector2(0.8f, 2f), bodyRenderer, null);
			// Only the player's engine is heard: an opponent's loop would fill the output.
			moto.AddComponent<CESimpleVehicleSoundManager>().With("m_engineSoundClip", isPlayer ? Clip("MotoEngine") : null, "m_engineSoundVolume", 1f);

			return moto;
		}

		/// <summary>A wheel on its pivot under the renderers; the behaviour spins the wheel.</summary>
		static Transform Wheel(string name, Transform renderers, float z)
		{
			Transform pivot = Obj(name + "Pivot", renderers.gameObject).transform;
			pivot.localPosition = new Vector3(0f, 0.3f, z);
			Transform wheel = Obj(name + "Wheel", pivot.gameObject).transform;
			wheel.localPosition = Vector3.zero;
			wheel.gameObject.AddComponent<MeshRenderer>();
			return wheel;
		}

		/// <summary>A gear up to maxSpeed km/h whose torque fades to 70% across it.</summary>
		static CEGearsInfo.Gear Gear(float maxSpeed)
		{
			return New<CEGearsInfo.Gear>("maxGearSpeed", maxSpeed, "torque", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.7f)), "torqueMultiplier", 1f);
		}

		/// <summary>A rider: the suit takes the vehicle's rider material; the animator plays its clips on the rider's Animation.</summary>
		static GameObject Rider(string name)
		{
			GameObject rider = new GameObject(name);
			MeshRenderer suit = rider.AddComponent<MeshRenderer>();
			CEMaterialLoader loader = rider.AddComponent<CEMaterialLoader>();
			loader.m_renderers = new Renderer[] { suit };
			CEVehicleAnimator animator = rider.AddComponent<CEVehicleAnimator>().With("m_animation", rider.AddComponent<Animation>(), "m_animationsName", s_riderClips);
			rider.AddComponent<CEPilot>().With("m_materialLoader", loader, "m_animator", animator);
			return rider;
		}
	}
}

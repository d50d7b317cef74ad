// The formula race: the player's and the opponents' formula cars with their pilots, loaded from Resources by the
// track manager, the garage previews, and the decal material whose texture follows the world.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class FormulaPrefabs
	{
		/// <summary>CETrackManager.m_vehicleResourcesPath in the race scene.</summary>
		public const string C_PATH = "Formula Cars/";
		/// <summary>The decal texture of each world (twelve tracks a world).</summary>
		public static readonly string[] s_worldTextures = { "Formula/Textures/World1", "Formula/Textures/World2" };
		static GameObject s_pilot, s_lastPilot;
		static Material s_decals;

		/// <summary>The cars and previews; the pilots and the decal material the loader and its additional data hold.</summary>
		public static void Register()
		{
			s_decals = new Material(Shader.Find("Diffuse")) { name = "FormulaDecals" };
			foreach (string texture in s_worldTextures)
				Resources.Register(texture, new Texture2D(256, 256) { name = texture.Substring(texture.LastIndexOf('/') + 1) });
			s_pilot = EngineHost.NewPrefab(() => Pilot("Pilot"));
			s_lastPilot = EngineHost.NewPrefab(() => Pilot("LastPilot"));
			VehiclePrefabs.RegisterVehicles(C_PATH, Formula);
			for (int n = 1; n <= 3; n++)
				VehiclePrefabs.RegisterPreview(n, "FormulaPreview", "Body");
		}

		/// <summary>The vehicle loader and the pilots it seats, on the menu's or the race's managers: it makes the garage previews and the race's vehicles.</summary>
		public static void AddLoader(GameObject managers)
		{
			managers.AddComponent<TFVehiclesAddtionalData>().With("m_pilotPrefab", s_pilot, "m_lastPilotPrefab", s_lastPilot);
			managers.AddComponent<TFVehicleLoader>().With(
				"m_pilotPosition", new Vector3(0f, 0.5f, -0.4f),
				"m_materialToChange", s_decals,
				"m_textureNamePerWorld", s_worldTextures,
				"m_offsetPerWorld", new[] { Vector2.zero, new Vector2(0.5f, 0f) });
		}

		/// <summary>The formula race' loader, track info and vehicles' path in the race scene.</summary>
		public static void AddTo(GameObject managers, CETrackManager track)
		{
			AddLoader(managers);
			track.With("m_vehicleResourcesPath", C_PATH, "m_gameSpecificInfo", track.gameObject.AddComponent<TFTrackInfo>());
		}

		/// <summary>The car's chassis, with its visible parts under "Renderers" (where the loader seats the pilot) and the world's decals.</summary>
		static GameObject Formula(string name, bool isPlayer)
		{
			GameObject car = VehiclePrefabs.Car(name, isPlayer);
			GameObject renderers = Obj("Renderers", car);
			Add<MeshRenderer>("Decals", renderers).sharedMaterial = s_decals;
			car.GetComponent<CECarBehaviour>().Set("m_renderers", renderers.transform);
			return car;
		}

		/// <summary>A pilot whose suit takes the vehicle's pilot material.</summary>
		static GameObject Pilot(string name)
		{
			GameObject pilot = new GameObject(name);
			MeshRenderer suit = pilot.AddComponent<MeshRenderer>();
			CEMaterialLoader loader = pilot.AddComponent<CEMaterialLoader>();
			loader.m_renderers = new Renderer[] { suit };
			pilot.AddComponent<CEPilot>().m_materialLoader = loader;
			return pilot;
		}
	}
}

// The persistent GameManager prefab: the managers that outlive a scene, and the game data.
using UnityEngine;
using GM = CEGameManager;

namespace Example
{
	public static class GameManagerPrefab
	{
		public const string C_PATH = "CarEngine/Prefabs/GameManager/GameManager";

		public static void Register()
		{
			Resources.Register(C_PATH, EngineHost.NewPrefab(Build));
		}

		static GameObject Build()
		{
			GameObject gm = new GameObject("GameManager");
			gm.AddComponent<CEGameManager>().With(
				"m_GUILayerIndex", 8,
				// 4 levels: the last unlocked level reads at most count - 1, and the rate prompt wants it above 2.
				"m_levelsInfo", new[] { Level(1, 200f), Level(2, 300f), Level(3, 400f), Level(4, 500f) },
				"m_playableVehiclesInfo", new[] { Vehicle("Player") },
				"m_opponentsVehiclesInfo", new[] { Vehicle("Opponent1"), Vehicle("Opponent2"), Vehicle("Opponent3") },
				"m_countdownSettings", Fields.New<GM.CountDownSettings>("timeBeforeGo", 3f),
				"m_mustBuyVehiclesInOrder", true,
				"m_buyableVehicles", new[] { Buyable(1, "Roadster", 0f, 150f, 1f), Buyable(2, "Coupe", 20000f, 180f, 1.2f), Buyable(3, "Racer", 60000f, 220f, 1.5f) },
				"m_itemsInfo", new[] { Fields.New<GM.PurchasableItemInfo>("name", "Turbo", "maxItems", GM.C_MAX_TURBO_COUNT) },
				"m_collectiblePrefabNames", new[] { "Collectibles/Coin" },
				"m_vehicleMaterialsPath", "Vehicles/Materials/",
				"m_displayInputChoicePrefab", true);

			gm.AddComponent<CESceneManager>();
			gm.AddComponent<CEOptionsManager>().With(
				"m_difficultyMaxSpeedCoef", new[] { 0.9f, 1f, 1.1f },
				"m_difficultyAccCoef", new[] { 0.9f, 1f, 1.1f });
			gm.AddComponent<CEQualityManager>().With(
				"m_qualitiesInfo", new[] { Quality(CEQualityManager.QualityType.LOW, "Fastest", false), Quality(CEQualityManager.QualityType.MEDIUM, "Good", true), Quality(CEQualityManager.QualityType.HIGH, "Fantastic", true) },
				"m_shadersPerQuality", new[] { Fields.New<CEQualityManager.ShadersPerQuality>("shaderNamePerQuality", new[] { "Materials/Low/Track", "Materials/Medium/Track", "Materials/High/Track" }) });
			gm.AddComponent<CEShaderQualityManager>().Set("m_materialsInfo", new[] {
				Fields.New<CEShaderQualityManager.MaterialShaderInfo>("material", Resources.Load<Material>("Materials/Vehicle"), "shaderNamePerQuality", new[] { "Mobile/VertexLit", "Mobile/Diffuse", "Diffuse" }) });

			gm.AddComponent<CEMusicManager>().With("m_menuMusic", Fields.Clip("MenuMusic"), "m_gameMusic", Fields.Clip("RaceMusic"));
			string[] sounds = { "Coin", "MoneyEarned", "Purchase" };
			gm.AddComponent<CESoundManager>().With(
				"m_sounds", System.Array.ConvertAll(sounds, Fields.Clip),
				"m_soundName", sounds,
				"m_soundVolumes", new[] { 1f, 1f, 1f });
			gm.AddComponent<CEClickSoundManager>().With(
				"m_clickOkSound", Fields.Sound("ClickOk", gm),
				"m_clickErrorSound", Fields.Sound("ClickError", gm));
			gm.AddComponent<CEAdsManager>();
			gm.AddComponent<Analytics>();
			return gm;
		}

		static GM.LevelInfo Level(int n, float award)
		{
			return Fields.New<GM.LevelInfo>(
				"sceneIdx", 2, "worldPrefabName", "World" + n, "environmentTexturesToLoad", "", "trackPrefabName", "Track" + n,
				"lapsToWin", 2, "minPosToWin", 1, "collectibleValue", 1f,
				"opponents", new[] { Opponent(0), Opponent(1), Opponent(2) },
				"playerCharacs", new[] { 150f, 1f },
				"AICharacs", new[] { 90f + 20f * n, 1f },
				"itemsPrices", new[] { 500f * n },
				"awardLevel1", award, "awardLevel2", award * 3, "awardLevel3", award * 10);
		}

		static GM.OpponentInfo Opponent(int carIdx)
		{
			return Fields.New<GM.OpponentInfo>("opponentCarInfoIndex", carIdx);
		}

		static GM.VehicleInfo Vehicle(string prefab)
		{
			return Fields.New<GM.VehicleInfo>("prefabName", prefab, "materialsName", new[] { prefab + "Body", prefab + "Pilot" });
		}

		static GM.BuyableVehicle Buyable(int n, string name, float price, float speed, float acc)
		{
			return Fields.New<GM.BuyableVehicle>("previewPrefabName", "Preview" + n, "vehicleName", name, "materialsName", new[] { "Body" + n, "Pilot" + n },
				"moneyToBuy", price, "characteristics", new[] { speed, acc });
		}

		static CEQualityManager.QualityInfo Quality(CEQualityManager.QualityType type, string settings, bool effects)
		{
			return Fields.New<CEQualityManager.QualityInfo>("qualityType", type, "linkedQualitySettingsName", settings, "isUsingEffects", effects);
		}
	}
}

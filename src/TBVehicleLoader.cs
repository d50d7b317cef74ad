/*
 * Spawns the race vehicles for a track and builds a shop preview of a buyable car. LoadVehicles
 * puts the player in a random starting slot and fills every other slot from the level's opponent
 * list, using either a fixed AI car or a random one not yet used. It then sets speeds and
 * materials and puts each vehicle in the race-begin state. Materials come from a folder chosen by
 * the current quality setting, and AI acceleration scales with track index, difficulty and
 * game-plus mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class TBVehicleLoader : CEIVehicleLoader
{
	/// <summary>
	/// Uniform scale applied to the preview last, after position and rotation are set.
	/// </summary>
	public float m_previewScale = 1.7f;

	public override void InitializeComponent()
	{
	}

	public override void LoadVehicles(TGTrackContainer loadedTrack, CEVehicle[] vehicles, ref CEVehicle player, CEGameManager.LevelInfo levelInfo)
	{
		CEGameManager.VehicleInfo vehicleInfo = null;
		CEGameManager gameManager = Singleton<CEGameManager>.Instance;
		CETrackManager trackManager = Singleton<CETrackManager>.Instance;
		CEStartingPosition[] startingPositions = loadedTrack.m_startingPositions.GetStartingPositions();
		List<int> cars = new List<int>();
		int speedIdx = Singleton<CEICharacsCalculator>.Instance.GetSpeedIdx();
		int accIdx = Singleton<CEICharacsCalculator>.Instance.GetAccIdx();
		int difficulty = CEOptionsManager.GetDifficulty();
		// Example: track index 10 gives 1 + 10 × 0.002 = 1.02, so the base coefficient rises 2%
		// before the difficulty factor is applied; game plus adds a further 10% below.
		float aiAccelerationCoef = trackManager.m_AIAccelerationCoef * (1f + (float)Singleton<CESceneManager>.Instance.GetTrackIdx() * 0.002f) * Singleton<CEOptionsManager>.Instance.GetDifficultyAccCoef(difficulty);
		if (CEGameManager.IsInGamePlusMode())
		{
			aiAccelerationCoef *= 1.1f;
		}
		// Material folder depends on quality: base path, then the quality name, then a slash, with
		// the material name appended per vehicle.
		string path = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/";
		float difficultyMaxSpeedCoef = Singleton<CEOptionsManager>.Instance.GetDifficultyMaxSpeedCoef(difficulty);
		// Picks the player's slot at random; with the exclusive int bound the result lies between
		// 0 and Length − 1.
		int playerCarId = Mathf.Min(Random.Range(0, vehicles.Length), vehicles.Length);
		// Opponent list index, advanced only for AI slots so the player's slot uses no entry; with
		// four vehicles and the player in slot 2, slots 0, 1 and 3 read opponents 0, 1 and 2.
		int levelInfoId = 0;
		for (int i = 0; i < vehicles.Length; i++)
		{
			if (i == playerCarId)
			{
				vehicleInfo = gameManager.GetPlayerCarInfo(0);
				vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, true, i);
				player = vehicles[i];
				player.GetBehaviour().SetIsPlayer(true);
				int selectedVehicle = CEOptionsManager.GetSelectedVehicle();
				CEGameManager.BuyableVehicle buyableVehicle = gameManager.GetBuyableVehicle(selectedVehicle);
				player.SetTopSpeed(buyableVehicle.characteristics[speedIdx], buyableVehicle.characteristics[accIdx]);
				// The needle's scale tops out 20% above the car's speed stat, e.g. a stat of 100
				// gives 120 times the display multiplier.
				Singleton<CESpeedNeedle>.Instance.SetMaxDisplayedSpeed(buyableVehicle.characteristics[speedIdx] * 1.2f * trackManager.m_showedSpeedMultiplicator);
				CECollectible.InitVehicle(player.GetMainCollider());
				player.LoadMaterial(path + buyableVehicle.materialsName[0]);
			}
			else
			{
				if (levelInfo.opponents[levelInfoId].opponentCarInfoIndex != -1)
				{
					vehicleInfo = gameManager.GetAICarInfo(levelInfo.opponents[levelInfoId].opponentCarInfoIndex);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					// Recorded so later random picks skip this car.
					cars.Add(levelInfo.opponents[levelInfoId].opponentCarInfoIndex);
				}
				else
				{
					// The int upper bound is exclusive, so any AI car can be chosen at random.
					// The retry loop never ends if every AI car is already in use.
					int iCar = Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());
					while (cars.Contains(iCar))
					{
						iCar = Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());
					}
					vehicleInfo = gameManager.GetAICarInfo(iCar);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					cars.Add(iCar);
				}
				// When this flag is false, SetTopSpeed is skipped for this opponent.
				if (levelInfo.opponents[levelInfoId].useMaxSpeed)
				{
					// AI top speed scales by the difficulty's max-speed factor, and acceleration
					// by the combined coefficient computed above.
					vehicles[i].SetTopSpeed(levelInfo.AICharacs[speedIdx] * difficultyMaxSpeedCoef, levelInfo.AICharacs[accIdx] * aiAccelerationCoef);
				}
				vehicles[i].LoadMaterial(path + vehicleInfo.materialsName[0]);
				levelInfoId++;
			}
			// Every vehicle, player included, is put in the race-begin driving state.
			vehicles[i].SetDrivingState(CEIVehicleBehaviour.DrivingState.RACE_BEGIN, false);
		}
	}
	public override void LoadVehiclePreview(CEGameManager.BuyableVehicle vehicle, float height, ref Transform vehiclePreview, float beginningAngle, int vehicleId)
	{
		GameObject vehiclePreviewPrefab = Resources.Load(Singleton<CEGameManager>.Instance.m_pathToVehiclesPreviewPrefab + "/" + vehicle.previewPrefabName) as GameObject;
		vehiclePreview = Object.Instantiate<GameObject>(vehiclePreviewPrefab).transform;
		vehiclePreview.parent = base.transform;
		vehiclePreview.localPosition = Vector3.up * height;
		vehiclePreview.localRotation = Quaternion.Euler(0f, beginningAngle, 0f);
		// An empty first material name leaves the prefab's own material in place.
		if (!string.IsNullOrEmpty(vehicle.materialsName[0]))
		{
			string resourcePath = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/";
			CEMaterialLoader materialLoader = vehiclePreview.GetComponent<CEMaterialLoader>();
			materialLoader.ApplyMaterialFromResources(resourcePath + vehicle.materialsName[0]);
		}
		// Set after parenting, so the scale is relative to this loader's transform.
		vehiclePreview.localScale = m_previewScale * Vector3.one;
	}

	public override void OnTrackLoaded(int trackId)
	{
	}
}

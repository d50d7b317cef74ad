/*
 * Spawns the race vehicles for a track and builds a shop preview of a buyable car. The player
 * always takes the last starting slot, and each earlier slot i reads opponent entry i, which names
 * a fixed AI car or asks for a random unused one. Player speed comes from the selected buyable
 * car's characteristics, AI speed from the level's AI characteristics.
 */
using System.Collections.Generic;
using UnityEngine;

public class TCCarLoader : CEIVehicleLoader
{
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
		// Quality-specific material folder shared by player and AI cars.
		string path = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/";
		for (int i = 0; i < vehicles.Length; i++)
		{
			// The last slot is the player's, so opponent entries 0 to Length − 2 are read; with
			// five vehicles, slots 0 to 3 are AI and slot 4 is the player.
			if (i == vehicles.Length - 1)
			{
				vehicleInfo = gameManager.GetPlayerCarInfo(0);
				vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, true, i);
				player = vehicles[i];
				int selectedVehicle = CEOptionsManager.GetSelectedVehicle();
				CEGameManager.BuyableVehicle buyableVehicle = gameManager.GetBuyableVehicle(selectedVehicle);
				player.SetTopSpeed(buyableVehicle.characteristics[speedIdx], buyableVehicle.characteristics[accIdx]);
				// The needle range is 20% above the speed stat, times the display multiplier.
				Singleton<CESpeedNeedle>.Instance.SetMaxDisplayedSpeed(buyableVehicle.characteristics[speedIdx] * 1.2f * trackManager.m_showedSpeedMultiplicator);
				player.GetBehaviour().SetIsPlayer(true);
				CECollectible.InitVehicle(player.GetMainCollider());
				player.LoadMaterial(path + buyableVehicle.materialsName[0]);
			}
			else
			{
				if (levelInfo.opponents[i].opponentCarInfoIndex != -1)
				{
					vehicleInfo = gameManager.GetAICarInfo(levelInfo.opponents[i].opponentCarInfoIndex);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					// Kept in the used list so random picks avoid it; fixed indices are not
					// checked against that list.
					cars.Add(levelInfo.opponents[i].opponentCarInfoIndex);
				}
				else
				{
					// The int upper bound is exclusive, so any AI car can be drawn. This spins
					// forever if no unused car remains.
					int iCar = Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());
					while (cars.Contains(iCar))
					{
						iCar = Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());
					}
					vehicleInfo = gameManager.GetAICarInfo(iCar);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					cars.Add(iCar);
				}
				// When the flag is false, SetTopSpeed is skipped for this opponent.
				if (levelInfo.opponents[i].useMaxSpeed)
				{
					// AI top speed is the raw level stat; only acceleration is scaled, by the
					// track manager's AI acceleration coefficient.
					vehicles[i].SetTopSpeed(levelInfo.AICharacs[speedIdx], levelInfo.AICharacs[accIdx] * trackManager.m_AIAccelerationCoef);
				}
				vehicles[i].LoadMaterial(path + vehicleInfo.materialsName[0]);
			}
			// All vehicles start in the race-begin driving state.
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
		// Skipped when the first material name is empty; the preview then keeps its prefab
		// material, and since no scale is set here it keeps the prefab scale too.
		if (!string.IsNullOrEmpty(vehicle.materialsName[0]))
		{
			vehiclePreview.GetComponent<CEMaterialLoader>().ApplyMaterialFromResources(Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/" + vehicle.materialsName[0]);
		}
	}
}

/*
 * Spawns the race grid for the moto mode and builds menu previews, attaching a male or female
 * pilot model to each bike. LoadVehicles puts the player in the last grid slot with the selected
 * buyable vehicle. It fills every earlier slot i from opponent entry i, using either a fixed AI
 * car or a random unused one. Pilot gender comes from TMVehiclesAddtionalData: the playable table
 * for the player and preview, the opponent table for AIs. Each pilot's animator is handed to the
 * bike's CEMotoBehaviourRaycast, and material paths join the quality folder, the bike or pilot
 * subfolder and a name from materialsName.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for the TM gameMode : loads from the resources the player and the AIs according to the chosen parameters
/// </summary>
public class TMMotoLoader : CEIVehicleLoader
{
	/// <summary>
	/// Local placement of every pilot under a bike's renderers parent, in race and preview alike.
	/// </summary>
	public Vector3	m_pilotPosition;
	public Vector3	m_pilotRotation;
	/// <summary>
	/// Inserted between the quality folder and the material name when paths are built.
	/// </summary>
	public string	m_pilotPath = "Pilots";
	public string	m_motoPath = "Moto";
	
	public override void InitializeComponent()
	{
	}
	
	public override void LoadVehicles(TGTrackContainer loadedTrack, CEVehicle[] vehicles, ref CEVehicle player, CEGameManager.LevelInfo levelInfo)
	{
		CEGameManager.VehicleInfo	  vehicleInfo = null;

		CEGameManager gameManager = Singleton<CEGameManager>.Instance;
		CETrackManager trackManager = Singleton<CETrackManager>.Instance;

		CEStartingPosition[] startingPositions = loadedTrack.m_startingPositions.GetStartingPositions();

		List<int> cars = new List<int>();

		int speedIdx = Singleton<CEICharacsCalculator>.Instance.GetSpeedIdx();
		int accIdx = Singleton<CEICharacsCalculator>.Instance.GetAccIdx();
		
		int  difficulty = CEOptionsManager.GetDifficulty();
		
		// AI acceleration multiplier: base coefficient times (1 + 0.002 * track index) times the
		// difficulty coefficient, then times 1.1 in game plus mode. Track index 25 with unit
		// coefficients gives 1.05, or 1.155 in game plus.
		float AINitroAmount = (trackManager.m_AIAccelerationCoef * (1f + ((float)Singleton<CESceneManager>.Instance.GetTrackIdx()) * 0.002f) * Singleton<CEOptionsManager>.Instance.GetDifficultyAccCoef(difficulty));
		
		if(CEGameManager.IsInGamePlusMode())
			AINitroAmount *= 1.1f;
		
		string  path = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/";

		TMVehiclesAddtionalData additionalData = Singleton<CEIVehiclesAdditionalData>.Instance as TMVehiclesAddtionalData;

		float difficultyMaxSpeedCoef = Singleton<CEOptionsManager>.Instance.GetDifficultyMaxSpeedCoef(difficulty);

		GameObject pilot = null;
		CEPilot pilotInfo = null;
		Transform pilotTransform = null;

		for (int i = 0; i < vehicles.Length; ++i)
		{
			// The player always takes the last slot, so opponent entries are read by slot index i
			// directly; with 5 vehicles, slots 0 to 3 use opponents 0 to 3.
			if (i == vehicles.Length - 1) //player vehicle
			{
				vehicleInfo = gameManager.GetPlayerCarInfo(0);
				vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, true, i);
				player = vehicles[i];
				player.GetBehaviour().SetIsPlayer(true);

				int idSelectedVehicle = CEOptionsManager.GetSelectedVehicle();

				//set the max speed
				CEGameManager.BuyableVehicle currentBuyable = gameManager.GetBuyableVehicle(idSelectedVehicle);

				// Player speed and acceleration come straight from the selected buyable's
				// characteristics. The needle maximum is 1.2 times that speed times the display
				// multiplier, e.g. 200 * 1.2 * 1 = 240.
				player.SetTopSpeed(currentBuyable.characteristics[speedIdx], currentBuyable.characteristics[accIdx]);

				//Needle calibration
				Singleton<CESpeedNeedle>.Instance.SetMaxDisplayedSpeed(currentBuyable.characteristics[speedIdx] * 1.2f * trackManager.m_showedSpeedMultiplicator);

				// Player gender is looked up by selected vehicle id in the playable table, so that
				// table needs an entry for every buyable vehicle.
				bool male = additionalData.IsPilotMale(idSelectedVehicle, false);
				
				if (male)
				{
					pilot = GameObject.Instantiate<GameObject>(additionalData.m_malePrefab);
				}
				else
				{
					pilot = GameObject.Instantiate<GameObject>(additionalData.m_femalePrefab);
				}

				pilotInfo = pilot.GetComponent<CEPilot>();
				pilotTransform = pilot.transform;
				// The behaviour must be a CEMotoBehaviourRaycast, otherwise the as cast yields
				// null and this call throws; the same cast then hands it the pilot's animator.
				pilotTransform.parent = (player.GetBehaviour() as CEMotoBehaviourRaycast).GetRenderersParent();
				pilotTransform.localEulerAngles = m_pilotRotation;
				pilotTransform.localPosition = m_pilotPosition;

				(player.GetBehaviour() as CEMotoBehaviourRaycast).SetPilotAnimator(pilotInfo.m_animator);

				// Only the player's collider is registered with the collectibles.
				CECollectible.InitVehicle(player.GetMainCollider());
				
				player.LoadMaterial(path + m_motoPath + currentBuyable.materialsName[0]);
				pilotInfo.m_materialLoader.ApplyMaterialFromResources(path + m_pilotPath + currentBuyable.materialsName[1]);
			}
			else //ai vehicle 
			{
				// Set from the opponent table, keyed by the AI car index rather than by grid slot.
				bool	male = false;
				if (levelInfo.opponents[i].opponentCarInfoIndex != -1) //given ai vehicle
				{
					vehicleInfo = gameManager.GetAICarInfo(levelInfo.opponents[i].opponentCarInfoIndex);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					// Fixed cars join the used list so random picks cannot repeat them.
					cars.Add(levelInfo.opponents[i].opponentCarInfoIndex);
					male = additionalData.IsPilotMale(levelInfo.opponents[i].opponentCarInfoIndex, true);
				}
				else //random ai vehicle
				{
					// The upper bound is excluded, so any AI car can be chosen at random, and the
					// loop needs an unused index to exist.
					int iCar = UnityEngine.Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());

					while (cars.Contains(iCar))
						iCar = UnityEngine.Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());

					vehicleInfo = gameManager.GetAICarInfo(iCar);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					cars.Add(iCar);
					male = additionalData.IsPilotMale(iCar, true);
				}

				if (male)
				{
					pilot = GameObject.Instantiate<GameObject>(additionalData.m_malePrefab);
				}
				else
				{
					pilot = GameObject.Instantiate<GameObject>(additionalData.m_femalePrefab);
				}

				pilotInfo = pilot.GetComponent<CEPilot>();
				pilotTransform = pilot.transform;
				// The pilot is parented and placed, then its animator is given to the bike's
				// behaviour before any materials load.
				pilotTransform.parent = (vehicles[i].GetBehaviour() as CEMotoBehaviourRaycast).GetRenderersParent();
				pilotTransform.localEulerAngles = m_pilotRotation;
				pilotTransform.localPosition = m_pilotPosition;
				
				// max speed
				if(levelInfo.opponents[i].useMaxSpeed)
				{
					// Applied only when the entry sets useMaxSpeed: level AI speed times the
					// difficulty coefficient, and level AI acceleration times AINitroAmount.
					vehicles[i].SetTopSpeed(levelInfo.AICharacs[speedIdx] * difficultyMaxSpeedCoef, levelInfo.AICharacs[accIdx] * AINitroAmount);
				}

				(vehicles[i].GetBehaviour() as CEMotoBehaviourRaycast).SetPilotAnimator(pilotInfo.m_animator);
				vehicles[i].LoadMaterial(path + m_motoPath + vehicleInfo.materialsName[0]);
				pilotInfo.m_materialLoader.ApplyMaterialFromResources(path + m_pilotPath + vehicleInfo.materialsName[1]);
			}
			
			// Every bike, player included, enters the race-begin state.
			vehicles[i].SetDrivingState(CEIVehicleBehaviour.DrivingState.RACE_BEGIN, false);
		}
	}
	
	//used to display the cars in the main menu
	public override void LoadVehiclePreview(CEGameManager.BuyableVehicle vehicle, float height, ref Transform vehiclePreview, float beginningAngle, int vehicleId)
	{
		// The preview prefab is loaded by name, parented under this loader, raised by height and
		// turned by beginningAngle about the vertical axis.
		GameObject vehiclePreviewPrefab = Resources.Load(Singleton<CEGameManager>.Instance.m_pathToVehiclesPreviewPrefab + "/" + vehicle.previewPrefabName) as GameObject;

		vehiclePreview = Instantiate<GameObject>(vehiclePreviewPrefab).transform;

		vehiclePreview.parent = transform;
		vehiclePreview.localPosition = Vector3.up * height;
		vehiclePreview.localRotation = Quaternion.Euler(0f, beginningAngle, 0f);

		TMVehiclesAddtionalData additionalData = Singleton<CEIVehiclesAdditionalData>.Instance as TMVehiclesAddtionalData;

		// Preview gender comes from the playable table indexed by vehicleId.
		bool male = additionalData.IsPilotMale(vehicleId, false);
		
		GameObject pilot = null;
		if (male)
		{
			pilot = GameObject.Instantiate<GameObject>(additionalData.m_malePrefab);
		}
		else
		{
			pilot = GameObject.Instantiate<GameObject>(additionalData.m_femalePrefab);
		}

		CEPilot pilotInfo = pilot.GetComponent<CEPilot>();
		Transform pilotTransform = pilot.transform;
		// The pilot goes under the preview's first child, so the prefab needs at least one.
		pilotTransform.parent = vehiclePreview.GetChild(0);
		pilotTransform.localEulerAngles = m_pilotRotation;
		pilotTransform.localPosition = m_pilotPosition;
		
		// With no body material name, neither body nor pilot material is applied here; no scale is
		// set on this preview.
		if(!string.IsNullOrEmpty(vehicle.materialsName[0]))
		{
			string  path = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/"; 
			
			CEMaterialLoader materialLoader = vehiclePreview.GetComponent<CEMaterialLoader>();
			materialLoader.ApplyMaterialFromResources(path + m_motoPath + vehicle.materialsName[0]);

			pilotInfo.m_materialLoader.ApplyMaterialFromResources(path + m_pilotPath + vehicle.materialsName[1]);
		}
	}
}

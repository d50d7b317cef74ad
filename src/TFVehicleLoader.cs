/*
 * Spawns the race grid for the formula mode and builds menu previews, attaching a pilot model to
 * each vehicle body. LoadVehicles walks every grid slot once. One randomly chosen slot gets the
 * player's selected buyable vehicle, and every other slot gets an opponent from the level data,
 * either a fixed AI car or a random one not yet on the grid. Race and preview both build material
 * paths from the same quality-dependent folder, then add a vehicle or pilot subfolder and a name
 * from materialsName, where index 0 is the body and index 1 the pilot. OnTrackLoaded swaps a
 * shared material's texture and offset for the world a track belongs to.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class for the TF gameMode : loads from the resources the player and the AIs according to the chosen parameters
/// </summary>
public class TFVehicleLoader : CEIVehicleLoader
{
	/// <summary>
	/// Local offset and Euler rotation given to every pilot after it is parented under a vehicle,
	/// both in the race and in the preview.
	/// </summary>
	public Vector3 m_pilotPosition;
	public Vector3 m_pilotRotation;
	/// <summary>
	/// Material whose main texture and offset OnTrackLoaded replaces; because it is a single
	/// Material object, every renderer sharing it shows the change.
	/// </summary>
	public Material m_materialToChange;
    /// <summary>
    /// Both arrays are indexed by the world number computed in OnTrackLoaded, so each needs an
    /// entry for every world the track ids can reach.
    /// </summary>
    public string[] m_textureNamePerWorld;
    public Vector2[] m_offsetPerWorld;

	/// <summary>
	/// Subfolders placed between the quality folder and the material name; each ends in a slash
	/// because the name is concatenated straight after it.
	/// </summary>
	public string	m_pilotPath = "Pilots/";
	public string	m_vehiclePath = "Formula/";
	/// <summary>
	/// Uniform scale applied to a preview vehicle once its pilot and materials are set.
	/// </summary>
	public float	m_previewScale = 1.7f;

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
		
		// Acceleration multiplier for AI opponents: the base coefficient, raised by 0.2 percent
		// per track index, times the difficulty's acceleration coefficient. For track index 10
		// with both coefficients at 1 this gives 1 * 1.02 * 1 = 1.02, or 1.122 in game plus mode.
		// It only reaches opponents whose level entry sets useMaxSpeed.
		float AINitroAmount = (trackManager.m_AIAccelerationCoef * (1f + ((float)Singleton<CESceneManager>.Instance.GetTrackIdx()) * 0.002f) * Singleton<CEOptionsManager>.Instance.GetDifficultyAccCoef(difficulty));
		if(CEGameManager.IsInGamePlusMode())
			AINitroAmount *= 1.1f;
		
		// Common root for every material load below, chosen by the current quality setting.
		string  path = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/";

		TFVehiclesAddtionalData additionalData = Singleton<CEIVehiclesAdditionalData>.Instance as TFVehiclesAddtionalData;

		float difficultyMaxSpeedCoef = Singleton<CEOptionsManager>.Instance.GetDifficultyMaxSpeedCoef(difficulty);

		GameObject pilot = null;
		CEPilot pilotInfo = null;
		Transform pilotTransform = null;

		// Integer Random.Range excludes its upper bound, so the player's slot is a random index
		// from 0 to vehicles.Length - 1. Starting positions are read by slot index, so there must
		// be at least as many of them as vehicles.
		int playerCarId = Mathf.Min(Random.Range(0, vehicles.Length), vehicles.Length);
		// Index into levelInfo.opponents, advanced only on AI slots, so opponent entries map to AI
		// vehicles in grid order with the player's slot skipped. With 4 vehicles and the player in
		// slot 2, slots 0, 1 and 3 read entries 0, 1 and 2.
		int levelInfoId = 0;

		for (int i = 0; i < vehicles.Length; ++i)
		{
			if (i == playerCarId) //player vehicle
			{
				// The player's prefab comes from player car info 0, while speed, acceleration and
				// materials come from the selected buyable vehicle.
				vehicleInfo = gameManager.GetPlayerCarInfo(0);
				vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, true, i);
				player = vehicles[i];
				player.GetBehaviour().SetIsPlayer(true);
				// pilot

				int idSelectedVehicle = CEOptionsManager.GetSelectedVehicle();

				//set the max speed
				CEGameManager.BuyableVehicle currentBuyable = gameManager.GetBuyableVehicle(idSelectedVehicle);

				// The player's speed uses the buyable's raw characteristics, without the
				// difficulty coefficients that scale the AIs. The needle maximum is 1.2 times that
				// speed times the display multiplier, e.g. 200 * 1.2 * 1 = 240.
				player.SetTopSpeed(currentBuyable.characteristics[speedIdx], currentBuyable.characteristics[accIdx]);
				
				//Needle calibration
				Singleton<CESpeedNeedle>.Instance.SetMaxDisplayedSpeed(currentBuyable.characteristics[speedIdx] * 1.2f * trackManager.m_showedSpeedMultiplicator);

				// Selecting the last buyable vehicle gives the player a separate pilot prefab; any
				// other selection uses the common one.
				if (idSelectedVehicle == Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1)
				{
					pilot = GameObject.Instantiate<GameObject>(additionalData.m_lastPilotPrefab);
				}
				else
				{
					pilot = GameObject.Instantiate<GameObject>(additionalData.m_pilotPrefab);
				}

				pilotInfo = pilot.GetComponent<CEPilot>();
				pilotTransform = pilot.transform;
				// Parenting under the renderers parent happens before the local offset and
				// rotation are set, so those values are relative to the vehicle.
				pilotTransform.parent = player.GetBehaviour().GetRenderersParent();
				pilotTransform.localEulerAngles = m_pilotRotation;
				pilotTransform.localPosition = m_pilotPosition;

				// Only the player's main collider is registered with the collectibles.
				CECollectible.InitVehicle(player.GetMainCollider());
				
				// Body material comes from materialsName[0] and pilot material from
				// materialsName[1], each under its own subfolder.
				player.LoadMaterial(path + m_vehiclePath + currentBuyable.materialsName[0]);
				pilotInfo.m_materialLoader.ApplyMaterialFromResources(path + m_pilotPath + currentBuyable.materialsName[1]);
			}
			else 
			{
				// An index of -1 marks an entry without a fixed car, which then takes a random
				// one.
				if (levelInfo.opponents[levelInfoId].opponentCarInfoIndex != -1) //given ai vehicle
				{
					vehicleInfo = gameManager.GetAICarInfo(levelInfo.opponents[levelInfoId].opponentCarInfoIndex);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					// Fixed cars are recorded as well, so later random picks skip them.
					cars.Add(levelInfo.opponents[levelInfoId].opponentCarInfoIndex);
				}
				else //random ai vehicle
				{
					// The int Range excludes its upper bound, so any AI car index can be picked at
					// random. The loop only ends if an unused index remains, so there must be at
					// least as many candidates as random opponents.
					int iCar = UnityEngine.Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());

					while (cars.Contains(iCar))
						iCar = UnityEngine.Random.Range(0, Singleton<CEGameManager>.Instance.GetAICarCount());

					vehicleInfo = gameManager.GetAICarInfo(iCar);
					vehicles[i] = trackManager.SpawnVehicle(trackManager.m_vehicleResourcesPath + vehicleInfo.prefabName, startingPositions[i].transform, false, i);
					cars.Add(iCar);
				}

				// AI drivers always use the common pilot prefab.
				pilot = GameObject.Instantiate<GameObject>(additionalData.m_pilotPrefab);
				pilotInfo = pilot.GetComponent<CEPilot>();
				pilotTransform = pilot.transform;
				pilotTransform.parent = vehicles[i].GetBehaviour().GetRenderersParent();
				pilotTransform.localEulerAngles = m_pilotRotation;
				pilotTransform.localPosition = m_pilotPosition;
				
				// max speed
				if(levelInfo.opponents[levelInfoId].useMaxSpeed)
				{
					// Top speed is the level's AI speed times the difficulty coefficient, and
					// acceleration the level's AI acceleration times AINitroAmount. Without
					// useMaxSpeed, SetTopSpeed is not called for that opponent.
					vehicles[i].SetTopSpeed(levelInfo.AICharacs[speedIdx] * difficultyMaxSpeedCoef, levelInfo.AICharacs[accIdx] * AINitroAmount);
				}
				
				vehicles[i].LoadMaterial(path + m_vehiclePath + vehicleInfo.materialsName[0]);
				pilotInfo.m_materialLoader.ApplyMaterialFromResources(path + m_pilotPath + vehicleInfo.materialsName[1]);
				// Advanced only here, after an opponent entry has been consumed.
				levelInfoId++;
			}
			
			// Every spawned vehicle, player included, enters the race-begin state at the end of
			// its slot's iteration.
			vehicles[i].SetDrivingState(CEIVehicleBehaviour.DrivingState.RACE_BEGIN, false);
		}
	}
	
	//used to display the cars in the main menu
	public override void LoadVehiclePreview(CEGameManager.BuyableVehicle vehicle, float height, ref Transform vehiclePreview, float beginningAngle, int vehicleId)
	{
		// The preview prefab is loaded by name from the preview folder; if the resource is
		// missing, the cast yields null and the Instantiate below fails.
		GameObject vehiclePreviewPrefab = Resources.Load(Singleton<CEGameManager>.Instance.m_pathToVehiclesPreviewPrefab + "/" + vehicle.previewPrefabName) as GameObject;

		vehiclePreview = Instantiate<GameObject>(vehiclePreviewPrefab).transform;

		// The preview hangs under this loader, raised by height and turned about the vertical axis
		// by beginningAngle.
		vehiclePreview.parent = transform;
		vehiclePreview.localPosition = Vector3.up * height;
		vehiclePreview.localRotation = Quaternion.Euler(0f, beginningAngle, 0f);
		
		TFVehiclesAddtionalData additionalData = Singleton<CEIVehiclesAdditionalData>.Instance as TFVehiclesAddtionalData;
		
		GameObject pilot = null;
		// Same last-vehicle pilot rule as in LoadVehicles, keyed here by the vehicleId argument.
		if (vehicleId == Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1)
		{
			pilot = GameObject.Instantiate<GameObject>(additionalData.m_lastPilotPrefab);
		}
		else
		{
			pilot = GameObject.Instantiate<GameObject>(additionalData.m_pilotPrefab);
		}

		CEPilot pilotInfo = pilot.GetComponent<CEPilot>();
		Transform pilotTransform = pilot.transform;
		// The pilot goes under the preview's first child, so the prefab needs at least one child.
		pilotTransform.parent = vehiclePreview.GetChild(0);
		pilotTransform.localEulerAngles = m_pilotRotation;
		pilotTransform.localPosition = m_pilotPosition;
		
		// A null or empty body material name skips both loads, so neither body nor pilot gets a
		// material from here.
		if(!string.IsNullOrEmpty(vehicle.materialsName[0]))
		{
			string path = Singleton<CEGameManager>.Instance.m_vehicleMaterialsPath + CEQualityManager.GetQualitySettings() + "/";

			CEMaterialLoader materialLoader = vehiclePreview.GetComponent<CEMaterialLoader>();
			materialLoader.ApplyMaterialFromResources(path + m_vehiclePath + vehicle.materialsName[0]);
			
			pilotInfo.m_materialLoader.ApplyMaterialFromResources(path + m_pilotPath + vehicle.materialsName[1]);
		}
		
		// Scale is set last, after the pilot is attached, so the pilot scales with the vehicle.
		vehiclePreview.localScale = m_previewScale * Vector3.one;
	}

    public override void OnTrackLoaded(int trackId)
    {
        // Tracks are grouped twelve per world, counting from 1: ids 1 to 12 give world 0, and ids
        // 13 to 24 give world 1.
        int worldId = (trackId - 1) / 12;

        Texture2D texture = Resources.Load<Texture2D>(m_textureNamePerWorld[worldId]);

        // A missing texture leaves the material as it was, offset included.
        if (texture != null)
        {
            m_materialToChange.mainTexture = texture;
            m_materialToChange.mainTextureOffset = m_offsetPerWorld[worldId];
        }
    }
}

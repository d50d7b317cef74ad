/*
 * Runs a race: it loads the vehicles and checkpoints for the current level, then drives a
 * per-frame phase machine from start, through an optional input-choice popup and a countdown, into
 * the race and results. During the race, Update advances each car's checkpoint, ranks all cars by
 * lap, checkpoint id and progress, and refreshes the HUD speed, position, wrong-way text and
 * minimap. OnPlayerLapIncreased records lap times and, on the final lap, ends the race, saves
 * unlock and best-score progress and hands results to the game-specific info component.
 * InitializeComponent must run before LoadVehicles, which reads the level info it stores.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class CETrackManager : Singleton<CETrackManager>
{
	#region public

	/// <summary>
	/// Minimum seconds between two minimap refreshes in UpdateHUD, so at most about five refreshes
	/// per second.
	/// </summary>
	public const float C_MINIMAP_REFRESH_PERIOD = 0.2f;
	
	[SerializeField]
	private CEStraightMinimap m_lineMinimap;
	[SerializeField]
	private CEIRaceCountDown m_countDown;
	
	/// <summary>
	/// All race vehicles, player included, sized in LoadVehicles to opponents plus one; index i
	/// matches m_carPositions[i].
	/// </summary>
	[System.NonSerialized]
	public CEVehicle[]					m_vehicles;
    public string                       m_vehicleResourcesPath = "Nascar Cars/";

	#endregion

	#region private

	/// <summary>
	/// BEGIN picks the next phase once, INPUT_CHOICE and RESULTS wait for outside calls, COUNT_DOWN
	/// starts the countdown, and RACE runs the per-frame tracking.
	/// </summary>
	public enum RacePhase
	{
		BEGIN,
		INPUT_CHOICE,
		COUNT_DOWN,
		RACE,
		RESULTS
	}

	/// <summary>
	/// Handed to the game-specific info when the race ends; lapTimes holds each player lap in
	/// milliseconds, with index 0 for the first lap.
	/// </summary>
	public struct ResultsInfo
	{
		public int carPosition;
		public int carsTotalNumber;
		public int[] lapTimes;

		public ResultsInfo(int carPosition, int carsTotalNumber, int[] lapTimes)
		{
			this.carPosition = carPosition;
			this.carsTotalNumber = carsTotalNumber;
			this.lapTimes = lapTimes;
		}
	}

    /// <summary>
    /// Delay in seconds used by both wrong-way timers in CheckIfWrongWay, before the text is shown
    /// and before it is hidden.
    /// </summary>
    [SerializeField]
    private float                                   m_timeBeforeDisplayingWrongWay = 1f;
    /// <summary>
    /// A car counts as reversed when the dot product of its forward direction with the segment into
    /// its closest checkpoint falls below the negated value.
    /// </summary>
    [SerializeField]
    private float                                   m_minDotProdForWrongWay = 10f;
    
    public float                                      m_showedSpeedMultiplicator = 0.8f;
    
	/// <summary>
	/// Same vehicles as m_vehicles, reordered in place each race frame so index 0 is the leader.
	/// </summary>
	private FixedSizeArray<CEVehicle>				m_orderedCars;
	
	private RacePhase								m_racePhase;
	private CEGameManager.CountDownSettings			m_countdownSettings;
	private CECheckpointsContainer.RunTimeCheckpoint[]	m_checkpoints;
	
	/// <summary>
	/// Last sampled position of each vehicle, written in UpdateCheckpoints and read by
	/// TryRespawnCar to keep respawns off other cars.
	/// </summary>
	[System.NonSerialized]
	public Vector3[]								m_carPositions;
	
	/// <summary>
	/// Only looping tracks get checkpoint advancing, wrong-way checks and progress values in
	/// UpdateCheckpoints.
	/// </summary>
	private bool									m_isTrackLooping = false;
	
	public int										m_carRespawnLayer = 15;
    public int                                      m_carLayer = 8;
    
	private CEGameManager.LevelInfo					m_levelInfo;
	private int										m_lapsToWin;
	private CEVehicle								m_player;
	
	/// <summary>
	/// Player lap durations in milliseconds, one slot per lap to win; m_lapBeginningTime is the
	/// Time.time at which the current lap began.
	/// </summary>
	private int[]									m_lapTimes;
	private float									m_lapBeginningTime;
	
	private CESpeedNeedle							m_speedNeedle;
	private SpriteText								m_speedText;
	private SpriteText								m_collectiblesText;
	private SpriteText								m_positionText;
	private SpriteText                              m_wrongWayText;
	private bool                                    m_isPlayerInWrongWay;
	private CustomTimer                             m_wrongWayDisplayingTimer;
	private CustomTimer								m_wrongWayHidingTimer;
	
	/// <summary>
	/// Limits respawns to one car per frame: a successful TryRespawnCar sets it and every Update
	/// clears it.
	/// </summary>
	private bool									m_hasRespawnACar = false;

	[SerializeField]
	private CEIGameSpecificInfo						m_gameSpecificInfo;
	private int										m_collectiblesCnt = 0;

	public float 									m_AIAccelerationCoef = 1.1f;

	private float									m_lastMinimapRefreshTime = 0f;

	[SerializeField]
	private SpriteText								m_availableTurboText;

	private System.Text.StringBuilder				m_stringBuilder;
	
	#endregion
	
	/// <summary>
	/// Reads HUD widgets from CEInGameHUD and hides the position, lap and wrong-way texts until the
	/// race starts. It then takes the level info from the normal or game-plus table and copies its
	/// lap count into CEAIVehicleController.s_lapsNumber.
	/// </summary>
	public override void InitializeComponent()
	{
		if(m_gameSpecificInfo == null)
		{
			m_gameSpecificInfo = GetComponent<CEIGameSpecificInfo>();
		}

		// HUD initializations
		m_hasRespawnACar = false;

		CEInGameHUD hud = Singleton<CEInGameHUD>.Instance;
		
		m_speedNeedle					= hud.m_needle;
		m_collectiblesText				= hud.m_collectibleText;
		if(m_collectiblesText != null)
		{
			m_collectiblesText.Text		= "+ 0";
		}
		m_speedText						= hud.m_speedText;
		m_speedText.Text				= "0";
		
		m_positionText					= hud.m_positionText;
		m_positionText.Hide(true);
		hud.m_lapNumberText.Hide(true);
		
		m_wrongWayText                  = hud.m_wrongWayText;
		m_wrongWayText.Hide(true);
		
		if (!CEGameManager.IsInGamePlusMode())
		{
			m_levelInfo						= Singleton<CEGameManager>.Instance.GetCurrentLevelInfo();
		}
		else
		{
			m_levelInfo						= Singleton<CEGameManager>.Instance.GetCurrentLevelInfoPlus();
		}
		m_lapsToWin						= m_levelInfo.lapsToWin;
		CEAIVehicleController.s_lapsNumber	= m_lapsToWin;
		
		m_stringBuilder					= new System.Text.StringBuilder();
	}
	
	/// <summary>
	/// Resolves the track (the given one, else the last loaded, else the track singleton) and
	/// registers its pathfinding map. The vehicle loader then fills m_vehicles and m_player, and
	/// the method sets up checkpoints, ordering, minimap, lap-time slots, wrong-way timers and the
	/// turbo count. Update calls it itself when the countdown starts without settings loaded.
	/// </summary>
	public void LoadVehicles(TGTrackContainer loadedTrack)
	{
		// Hack for trackSelection
		if(loadedTrack == null)
		{
			loadedTrack = Singleton<CEGameManager>.Instance.GetLastLoadedTrack();
		}
		
		if(loadedTrack == null)
		{
			loadedTrack = Singleton<TGTrackContainer>.Instance;
		}
		
		((Singleton<CEIPathfindingManager>.Instance) as CEVehicleSimplePathfindingManager).RegisterMap(loadedTrack.m_pathfindingMap as CEVehicleSimplePathfindingMap);
		
		// One slot per opponent plus the player; for example, 5 opponents give 6 vehicles and 6
		// tracked positions.
		int vehicleCount = m_levelInfo.opponents.Length + 1;
			
		m_vehicles = new CEVehicle[vehicleCount];
		m_carPositions = new Vector3[vehicleCount];

		Singleton<CEIVehicleLoader>.Instance.LoadVehicles(loadedTrack, m_vehicles, ref m_player, m_levelInfo);
    		
		m_countdownSettings = Singleton<CEGameManager>.Instance.GetCountdownSettings();
		
		m_racePhase = RacePhase.BEGIN;
		
		m_isTrackLooping = Singleton<CECheckpointsContainer>.Instance.IsTrackLooping();
		m_checkpoints = Singleton<CECheckpointsContainer>.Instance.GetCheckpointsArray();
		
		// Publishes the checkpoint count as a static value on CEVehicle.
		CEVehicle.s_checkpointsCnt = m_checkpoints.Length;
		
		m_orderedCars = new FixedSizeArray<CEVehicle>(m_vehicles.Length);
		foreach(CEVehicle vehicle in m_vehicles)
		{
			m_orderedCars.Add(vehicle);
		}
		
		if(m_lineMinimap == null)
		{
			m_lineMinimap = Singleton<CEStraightMinimap>.Instance;
		}
		
		if(m_lineMinimap != null)
		{
			m_lineMinimap.Initialize(m_vehicles, m_player, m_lapsToWin);
		}
		
		// Standings are computed one frame later, so cars are ranked before the race phase begins.
		StartCoroutine(InitCarPositions());
		
		m_lapTimes = new int[m_lapsToWin];

        m_isPlayerInWrongWay = false;
        m_wrongWayDisplayingTimer = new CustomTimer();
        m_wrongWayDisplayingTimer.Start(0f);
        m_wrongWayHidingTimer = new CustomTimer();
						m_wrongWayHidingTimer.Start(0f);

		// The turbo stock comes from the saved count and is mirrored on the turbo button text,
		// which OnTurboUsed refreshes later.
		int numberOfTurbo = CEGameManager.GetTurboCnt();
		m_player.GetBehaviour().SetAvailableTurbo(numberOfTurbo);
		m_availableTurboText = Singleton<CEGameButtonsManager>.Instance.TurboButton.GetSpriteText();
		if(m_availableTurboText != null)
		{
		    m_availableTurboText.Text = numberOfTurbo.ToString();
		}

		m_gameSpecificInfo.OnCarsLoaded();
	}
	
	/// <summary>
	/// Destroys every vehicle GameObject still alive and drops all references the manager holds.
	/// </summary>
	void OnDestroy()
	{
		if(m_vehicles != null)
		{
			for(int i=0; i<m_vehicles.Length; i++)
			{
				if(m_vehicles[i] != null)
				{
					GameObject.Destroy(m_vehicles[i].gameObject);
					m_vehicles[i] = null;
				}
			}
		}
		
		m_vehicles = null;
		
		m_orderedCars.Clear();
		m_orderedCars = null;
		
		m_countdownSettings = null;
		
		for(int i=0; i<m_checkpoints.Length; i++)
		{
			m_checkpoints[i] = null;
		}

		m_checkpoints = null;
		m_carPositions = null;
		
		m_levelInfo = null;
		m_player = null;
		
		m_lapTimes = null;
		
		m_speedNeedle = null;
		m_speedText = null;
		m_collectiblesText = null;
		m_positionText = null;
		m_wrongWayText = null;
		
		m_wrongWayDisplayingTimer = null;
		m_wrongWayHidingTimer = null;

		m_gameSpecificInfo = null;
		
		m_lineMinimap = null;
		m_countDown = null;

		m_availableTurboText = null;

		m_stringBuilder = null;
	}
	
	/// <summary>
	/// Instantiates the prefab at the Resources path prefabName, gives it the starting transform's
	/// world pose and appends the index to the clone's name, so 'Car(Clone)' with index 2 becomes
	/// 'Car(Clone)-2'. Only the player's vehicle becomes the game camera target.
	/// </summary>
	public CEVehicle SpawnVehicle(string prefabName, Transform startingPositionTransform, bool isPlayerVehicle, int vehicleIdx)
	{
		GameObject vehicleGo = (GameObject)GameObject.Instantiate(Resources.Load( prefabName ));
		Transform vehicleTransform = vehicleGo.transform;
		vehicleGo.name += "-" + vehicleIdx;

		vehicleTransform.localPosition = startingPositionTransform.position;
		vehicleTransform.localRotation = startingPositionTransform.rotation;

		CEVehicle vehicle = vehicleGo.GetComponent<CEVehicle>();

		if(isPlayerVehicle)
		{
			Singleton<CEGameCamera>.Instance.SetTarget(vehicleTransform, vehicle.GetBehaviour().GetTopSpeed());
		}

		return vehicle;
	}
	
	IEnumerator InitCarPositions()
	{
		// wait for physics init ...
		yield return null;
		
		UpdateCheckpoints();
		UpdateCarsPositions();
	}
	
	/// <summary>
	/// Only the RACE phase tracks checkpoints and rankings; COUNT_DOWN still refreshes the HUD.
	/// </summary>
	void Update()
	{
		m_hasRespawnACar = false;
		
		switch(m_racePhase)
		{
			case RacePhase.BEGIN:
			{
				// The input popup appears only on a first play when the game manager enables it,
				// otherwise the race goes straight to the countdown; OnInputPopupChoice is what
				// leaves INPUT_CHOICE.
				if(CEGameManager.IsPlayingFirstTime() && Singleton<CEGameManager>.Instance.m_displayInputChoicePrefab)
				{
					DisplayInputTypePopup();
					m_racePhase = RacePhase.INPUT_CHOICE;
				}
				else
				{
					m_racePhase = RacePhase.COUNT_DOWN;
				}

				break;
			}
			case RacePhase.INPUT_CHOICE:
			case RacePhase.RESULTS:
			{
				break;
			}
			case RacePhase.COUNT_DOWN:
			{
				// The countdown and WaitForCountDown are launched only while the countdown reports
				// it has not started.
				if( !m_countDown.IsStarted )
				{
					// if is player trying to access a track without loading it (debug only)
					if(m_countdownSettings == null)
					{
						LoadVehicles(Singleton<TGTrackContainer>.Instance);
					}

					// The countdown receives timeBeforeGo minus 3, while WaitForCountDown waits
					// the full timeBeforeGo; with timeBeforeGo at 5 the countdown gets 2 and the
					// race starts after 5 seconds.
					m_countDown.StartCountDown( m_countdownSettings.timeBeforeGo - 3.0f );
					StartCoroutine( WaitForCountDown() );
				}
				UpdateHUD();
				break;
			}
			case RacePhase.RACE:
			{
				UpdateCheckpoints();
				UpdateCarsPositions();
				UpdateHUD();
				break;
			}
		}
	}
	
	/// <summary>
	/// After the countdown delay it switches to RACE, starts every vehicle, starts timing the first
	/// lap and reveals the position and lap texts, such as '1 / 3' for lap index 0 of 3.
	/// </summary>
	IEnumerator WaitForCountDown()
	{
		yield return new WaitForSeconds( m_countdownSettings.timeBeforeGo );
		
		m_racePhase = RacePhase.RACE;
		
		foreach( CEVehicle car in m_vehicles )
		{
			car.BeginRace();
		}
		
		m_lapBeginningTime = Time.time;
		
		CEInGameHUD hud = Singleton<CEInGameHUD>.Instance;
		m_positionText.Hide(false);
		hud.m_lapNumberText.Hide(false);
		hud.m_lapNumberText.Text = ( m_player.m_currentLap + 1 ) + " / " + m_lapsToWin;
	}
	
	private void DisplayInputTypePopup()
	{
		GameObject inputPopup = GameObject.Instantiate( (GameObject)Resources.Load(Singleton<CEGameManager>.Instance.m_pathToInputChoicePrefab) ) as GameObject;

		Camera uiCam = Singleton<CEGameCameraUI>.Instance.GetComponent<Camera>();
		inputPopup.GetComponent<CEInputPopup>().OnDisplay(uiCam);
		
		// Places the popup 2 units along the UI camera's forward axis from the camera.
		inputPopup.transform.position = uiCam.transform.position + uiCam.transform.forward * 2.0f;
	}
	
	/// <summary>
	/// Stores the gyro option, reconfigures the driving buttons and the player's input, then lets
	/// Update start the countdown.
	/// </summary>
	public void OnInputPopupChoice(bool isUsingGyro)
	{
		if(isUsingGyro)
		{
			CEOptionsManager.SetUsingGyro(true);
		}
		else
		{
			CEOptionsManager.SetUsingGyro(false);
		}
		
		Singleton<CEGameButtonsManager>.Instance.ChangeConfig();
		m_player.OnInputTypeChanged();
		
		m_racePhase = RacePhase.COUNT_DOWN;
	}
	
	/// <summary>
	/// For every car it records the position. On looping tracks it also decides whether the car has
	/// passed its current checkpoint, flags wrong-way driving and stores a progress value that
	/// breaks ties at the same checkpoint.
	/// </summary>
	void UpdateCheckpoints()
	{
		int nbCheckpoints = m_checkpoints.Length;
		
		CEVehicle currentCar = null;
		for(int i=0; i<m_vehicles.Length; i++)
		{
			currentCar = m_vehicles[i];
			m_carPositions[i] = currentCar.GetPosition();

			CECheckpointsContainer.RunTimeCheckpoint currentCarCheckpoint = currentCar.m_currentCheckpoint;
			Vector3 checkpointPos = m_checkpoints[currentCarCheckpoint.id].position;
			
			Vector3 prevCheckpointPos;
			Vector3 nextCheckpointPos;

			Vector3 carPos = currentCar.GetPosition();
			Vector3 carToCheckpointVec = carPos - checkpointPos;
			
			// Null only when there are no checkpoints, in which case the car is skipped.
			CECheckpointsContainer.RunTimeCheckpoint closestCheckpoint = GetClosestCheckpoint(carPos);
			if(closestCheckpoint == null)
			{
                continue;
			}
			
            float lastCheckpointDotProd = 0f;
            float closestCheckpointDotProd = 0f;
			
			// if race is not looping, we don't care about laps
			if(m_isTrackLooping)
			{
				// Neighbour indices wrap, so with 10 checkpoints id 0 has previous 9 and id 9 has
				// next 0.
				prevCheckpointPos = m_checkpoints[ (currentCarCheckpoint.id - 1 + nbCheckpoints) % nbCheckpoints ].position;
				nextCheckpointPos = m_checkpoints[ (currentCarCheckpoint.id + 1) % nbCheckpoints ].position;
				
				Vector3 prevClosestCheckpointPos = m_checkpoints[ (closestCheckpoint.id - 1 + nbCheckpoints) % nbCheckpoints ].position;
				Vector3 closestCheckpointPos = m_checkpoints[ closestCheckpoint.id ].position;

				bool checkedForwardCheckpoint = false;
				
				// This is non-negative when the car lies at or beyond its current checkpoint along
				// the direction to the next one.
				lastCheckpointDotProd = Vector3.Dot(nextCheckpointPos - checkpointPos, carToCheckpointVec);
				Vector3 closestCheckpointVec = closestCheckpointPos - prevClosestCheckpointPos;
				closestCheckpointDotProd = Vector3.Dot(closestCheckpointVec, currentCar.GetForwardDirection());
				
				// The wrong-way test comes first, and a reversed car does not advance. Otherwise
				// the car advances when it is past its checkpoint and the closest checkpoint id is
				// not behind the current one; any other case clears the flag.
				if(closestCheckpointDotProd < -m_minDotProdForWrongWay)
				{
				    currentCar.m_isInWrongWay = true;
				}
				else if(lastCheckpointDotProd >= 0f && closestCheckpoint.id >= currentCarCheckpoint.id)
				{
					// Cars on one of the last two checkpoints may count a lap; with 10 checkpoints
					// that means ids 8 and 9.
					if(currentCarCheckpoint.id >= nbCheckpoints - 2)
					{
						currentCar.CanIncreaseLap();
					}
					// Advancing never wraps here: from the last id the next index would be 0, so
					// the current checkpoint stays on the last one.
					if( (currentCarCheckpoint.id+1) % nbCheckpoints != 0 )
					{
						currentCar.m_currentCheckpoint = m_checkpoints[ (currentCarCheckpoint.id+1) % nbCheckpoints ];
					}
					checkedForwardCheckpoint = true;
				    currentCar.m_isInWrongWay = false;
				}
				else
				{
				    currentCar.m_isInWrongWay = false;
				}
				
				if( currentCar == m_player )
			    {
			        CheckIfWrongWay(currentCar, carToCheckpointVec);
			    }

				// After an advance, progress is measured against the new current checkpoint and
				// its predecessor.
				if(checkedForwardCheckpoint)
				{
					prevCheckpointPos = m_checkpoints[ ( currentCar.m_currentCheckpoint.id - 1 + nbCheckpoints ) % nbCheckpoints ].position;
					checkpointPos = m_checkpoints[ currentCar.m_currentCheckpoint.id ].position;

					carToCheckpointVec = carPos - checkpointPos;
				}
			
				// Dot product of the segment back toward the previous checkpoint with the car's
				// offset from its checkpoint. It is 0 at the checkpoint and grows as the car sits
				// further behind, so a smaller value ranks ahead.
				currentCar.m_sqrDistanceToCheckpoint = Vector3.Dot(prevCheckpointPos - checkpointPos, carToCheckpointVec);
			}

		}
	}
	
	/// <summary>
	/// Debounces the text with two timers. Entering the wrong-way state starts the display timer
	/// and sets m_isPlayerInWrongWay, and the text appears once that timer finishes while the flag
	/// still holds. Leaving starts the hiding timer and clears the flag, and the text hides once
	/// that timer finishes.
	/// </summary>
	private void CheckIfWrongWay(CEVehicle currentCar , Vector3 checkPointToVehicleVector)
	{
	
	    if( currentCar.m_isInWrongWay )
	    {
	        if(!m_isPlayerInWrongWay && m_wrongWayDisplayingTimer.IsFinished())
	        {
	            m_wrongWayDisplayingTimer.Start(m_timeBeforeDisplayingWrongWay) ;
	            m_isPlayerInWrongWay = true;
	        }
	        else if(m_isPlayerInWrongWay && m_wrongWayDisplayingTimer.IsFinished() && m_wrongWayText.IsHidden())
	        {
	            m_wrongWayText.Hide(false);
	        }
	    }
	    else 
	    {
	        if(m_isPlayerInWrongWay && m_wrongWayHidingTimer.IsFinished())
	        {
	            m_wrongWayHidingTimer.Start(m_timeBeforeDisplayingWrongWay);
	            m_isPlayerInWrongWay = false;
	        }
	        else if(!m_isPlayerInWrongWay && m_wrongWayHidingTimer.IsFinished() && !m_wrongWayText.IsHidden())
	        {
	            m_wrongWayText.Hide(true);
	        }
	    }
	}
	
	/// <summary>
	/// Numbers the cars from 1 in sorted order.
	/// </summary>
	private void UpdateCarsPositions()
	{
		BubbleSortCarsWithPosition();
		
		int currentCarPosition = 1;
		for(int i=0; i<m_orderedCars.GetCount(); i++)
		{
			m_orderedCars.Get(i).m_currentRacePosition = currentCarPosition;
			currentCarPosition++;
		}
	}

	/// <summary>
	/// Each inner pass walks from the last car down to slot i and swaps neighbours when the earlier
	/// one is behind, which brings the best remaining car to slot i. Equal cars are never swapped,
	/// so ties keep their previous order.
	/// </summary>
	private void BubbleSortCarsWithPosition()
	{
		int lastCarIdx = m_orderedCars.GetCount() - 1;
		
		CEVehicle tmp = null;
		
		for(int i=0; i < lastCarIdx; i++)
		{
			for(int j=lastCarIdx; j>i; j--)
			{
				if(SortCarUsingCheckpoints(m_orderedCars.Get(j-1), m_orderedCars.Get(j)) > 0)
				{
					tmp = m_orderedCars.Get(j-1);
					m_orderedCars.Set(j-1, m_orderedCars.Get(j));
					m_orderedCars.Set(j, tmp);
				}
			}
		}
	}
	
	/// <summary>
	/// Negative when car1 is ahead. It compares laps, then checkpoint id, then the progress value,
	/// where smaller wins: lap 2 beats lap 1 whatever the checkpoints, and at equal lap and
	/// checkpoint a value of 5 beats 12.
	/// </summary>
	private int SortCarUsingCheckpoints(CEVehicle car1, CEVehicle car2)
	{
		int car1_currentLap = car1.m_currentLap;
		int car2_currentLap = car2.m_currentLap;
		
		if(car1_currentLap > car2_currentLap)
		{
			return -1;
		}
		else if(car1_currentLap < car2_currentLap)
		{
			return 1;
		}
		
		int car1_currentCheckpointId = car1.m_currentCheckpoint.id;
		int car2_currentCheckpointId = car2.m_currentCheckpoint.id;
		
		if(car1_currentCheckpointId > car2_currentCheckpointId)
		{
			return -1;
		}
		else if(car1_currentCheckpointId < car2_currentCheckpointId)
		{
			return 1;
		}
		
		if(car1.m_sqrDistanceToCheckpoint < car2.m_sqrDistanceToCheckpoint)
		{
			return -1;
		}
		else if(car1.m_sqrDistanceToCheckpoint > car2.m_sqrDistanceToCheckpoint)
		{
			return 1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// m_currentLap is already 1 after the first lap, so slot 0 gets that lap; for example, 42.3456
	/// s is stored as 42346 ms. The text then shows the next lap, and reaching m_lapsToWin ends the
	/// race.
	/// </summary>
	public void OnPlayerLapIncreased(CEVehicle playerCar)
	{
		float currentTime = Time.time;
		m_lapTimes[playerCar.m_currentLap - 1] = Mathf.RoundToInt((currentTime - m_lapBeginningTime) * 1000);
		m_lapBeginningTime = currentTime;
		
		Singleton<CEInGameHUD>.Instance.m_lapNumberText.Text = ( playerCar.m_currentLap + 1 ) + " / " + m_lapsToWin;
		if(m_lapsToWin == playerCar.m_currentLap)
		{
			m_player = playerCar;
			m_racePhase = RacePhase.RESULTS;
			OnRaceEnd(playerCar);
		}
	}
	
	/// <summary>
	/// Stops every vehicle, passes position, car count and lap times on, disables driving input and
	/// the HUD, saves progress, mutes sounds through OnPause and plays end effects if present.
	/// </summary>
	private void OnRaceEnd(CEVehicle playerCar)
	{
		foreach (CEVehicle car in m_vehicles)
		{
			car.OnEndRace();
		}
		
		m_gameSpecificInfo.OnRaceEnd(new ResultsInfo(playerCar.m_currentRacePosition, m_vehicles.Length, m_lapTimes), 3.0f);
		
		HideDrivingButtons();
		
		InputsManager.Instance.enabled = false;
		
		UpdateLevelsStatus();
		
		Singleton<CEInGameHUD>.Instance.HideHUD();
		if(m_lineMinimap != null)
		{
			m_lineMinimap.Hide();
		}
		
		CECollectible.StopCollection();
		
		OnPause();

		CEEndRaceFx endRaceFxMgr = Singleton<CEEndRaceFx>.Instance;
		if(endRaceFxMgr != null)
		{
			endRaceFxMgr.Play();
		}
		CEAdsManager adsManager = Singleton<CEAdsManager>.Instance;
		// An interstitial is requested only when none is ready, this is not the last level, and
		// the track index is above 1 or game-plus mode is on.
		if (adsManager != null && !adsManager.IsInterstitialReady() && !Singleton<CESceneManager>.Instance.IsLastLevel())
		{
			// no interstitial on the first level outside game plus mode
			if (Singleton<CESceneManager>.Instance.GetTrackIdx() > 1 || CEGameManager.IsInGamePlusMode())
			{
				adsManager.RequestInterstitial(false);
			}
		}
	}
	
	/// <summary>
	/// Ends ambient track sound and spawns the result popup prefab from its Resources path at the
	/// given position.
	/// </summary>
	public static CERaceResultPopup LoadResultPopup(Vector3 position)
	{
		CEAmbientSound.OnTrackEnd();
		
		GameObject resultsPopupGameObject = GameObject.Instantiate( (GameObject)Resources.Load(Singleton<CEGameManager>.Instance.m_pathToResultPopupPrefab), position, Quaternion.identity ) as GameObject;
		
		return resultsPopupGameObject.GetComponent<CERaceResultPopup>();
	}
	
	/// <summary>
	/// Passes 0 to the game-specific end-game hook, then marks the game as finished.
	/// </summary>
	public void DisplayEndGameScreen()
	{
		m_gameSpecificInfo.OnGameEnd(0f);
		
		// after end game screen has been displayed, game is finished
		CEGameManager.SetGameFinished();
	}
	
	public static CEEndGameScreen LoadEndGameScreen(Vector3 position)
	{
		GameObject endGameScreenGameObject = GameObject.Instantiate( (GameObject)Resources.Load(Singleton<CEGameManager>.Instance.m_pathToResultEndGameScreenPrefab), position, Quaternion.identity ) as GameObject;
		
		return endGameScreenGameObject.GetComponent<CEEndGameScreen>();
	}
	
	public void OnRaceNotVisible()
	{
		Singleton<CEGameCamera>.Instance.gameObject.SetActive(false);

		for(int i=0; i<m_vehicles.Length; i++)
		{
			GameObject.Destroy(m_vehicles[i].gameObject);
		}
		
		m_vehicles = null;

		Singleton<CEGameCameraUI>.Instance.gameObject.AddComponent<AudioListener>();
	}

	public void HideDrivingButtons()
	{
		Singleton<CEGameButtonsManager>.Instance.HideAll();
	}

	/// <summary>
	/// Throws if the track has no checkpoints.
	/// </summary>
	public CECheckpointsContainer.RunTimeCheckpoint GetFirstCheckpoint()
	{
		return m_checkpoints[0];
	}
	
	/// <summary>
	/// The next level is unlocked when the player's position is at most minPosToWin, so finishing
	/// 2nd with minPosToWin 3 unlocks index+1 in the normal or game-plus table.
	/// </summary>
	private void UpdateLevelsStatus()
	{
		bool isInGamePlus = CEGameManager.IsInGamePlusMode();
		int currentLevel = Singleton<CESceneManager>.Instance.GetTrackIdx();

		// next level is unlocked if player reached the required position
		if(m_player.m_currentRacePosition <= m_levelInfo.minPosToWin)
		{
			if(!isInGamePlus) 
			{
				// Update in-game unlock
				CEGameManager.SetLevelLocked(currentLevel+1, false);
				CEGameManager.TryUpdateLastUnlockedLevel(currentLevel+1);
			}
			else
			{
				// Update in-game plus unlock
				CEGameManager.SetLevelLockedPlus(currentLevel+1, false);
				CEGameManager.TryUpdateLastUnlockedLevelPlus(currentLevel+1);
			}
		}
		
		// The fastest stored lap replaces the saved best only when it is strictly lower.
		int fastestLap = Mathf.Min(m_lapTimes);
		
		// Best time has been done
		int bestLapTime = isInGamePlus ? CEGameManager.GetLevelBestTimePlus(currentLevel) : CEGameManager.GetLevelBestTime(currentLevel);
		if(fastestLap < bestLapTime)
		{
			if(!isInGamePlus)
			{
				CEGameManager.SetLevelBestTime(currentLevel, fastestLap);
			}
			else
			{
				CEGameManager.SetLevelBestTimePlus(currentLevel, fastestLap);
			}
		}
			
		// Best position has been done
		int bestPosition = -1;
		// Normal mode keeps best positions per difficulty and game-plus one per level; a negative
		// stored value means none yet, so any result is saved.
		int currentDifficulty = CEOptionsManager.GetDifficulty();
		if(!isInGamePlus)
		{
			bestPosition = CEGameManager.GetLevelBestPositionPerDifficulty(currentLevel, currentDifficulty);
		}
		else
		{
			bestPosition = CEGameManager.GetLevelBestPositionPlus(currentLevel);
		}
		
		if(m_player.m_currentRacePosition < bestPosition || bestPosition < 0)
		{
			if(!isInGamePlus)
			{
				CEGameManager.SetLevelBestPositionPerDifficulty(currentLevel, m_player.m_currentRacePosition, currentDifficulty);	
			}
			else
			{
				CEGameManager.SetLevelBestPositionPlus(currentLevel, m_player.m_currentRacePosition);
			}
		}
	}

	/// <summary>
	/// The shown speed is the absolute local velocity times 3.6 and the multiplier, so 10 with 0.8
	/// gives 28.8, shown as 29. The texts update only in RACE, while the needle also moves during
	/// the countdown.
	/// </summary>
	private void UpdateHUD()
	{
		// m_showedSpeedMultiplicator scales the displayed speed
		float lastLocalVelocity = m_player.GetLastLocalVelocity() * 3.6f * m_showedSpeedMultiplicator;
		
		if(m_racePhase == RacePhase.RACE)
		{
			m_speedText.Text = Mathf.RoundToInt( Mathf.Abs(lastLocalVelocity) ).ToString();

			// One reused StringBuilder builds the position text, such as '2 / 6'.
			m_stringBuilder.Length = 0;
			m_positionText.Text = m_stringBuilder.Append(m_player.m_currentRacePosition).Append(" / ").Append(m_vehicles.Length).ToString();
		}
		
		m_speedNeedle.DisplaySpeed(Mathf.Abs(lastLocalVelocity));
		

		// refresh not every frame
		if(m_lineMinimap != null && Time.time - m_lastMinimapRefreshTime > C_MINIMAP_REFRESH_PERIOD)
		{
			m_lastMinimapRefreshTime = Time.time;
			m_lineMinimap.UpdateMinimap();
		}
	}
	
	/// <summary>
	/// The strict comparison keeps the lower index when two distances tie.
	/// </summary>
	private CECheckpointsContainer.RunTimeCheckpoint GetClosestCheckpoint(Vector3 carPosition)
	{
		float shortestDistance = float.MaxValue;
		float currentSqrDistance = 0f;
		int currentResult = -1;
		
		for(int i=0; i<m_checkpoints.Length; i++)
		{
			currentSqrDistance = (m_checkpoints[i].position - carPosition).sqrMagnitude;
			
			if(currentSqrDistance < shortestDistance)
			{
				shortestDistance = currentSqrDistance;
				currentResult = i;
			}
		}

		if(currentResult == -1)
		{
			return null;
		}

		return m_checkpoints[currentResult];
	}
  
	/// <summary>
	/// Wraps the id, so with 10 checkpoints id 12 gives checkpoint 2.
	/// </summary>
	public Vector3 GetCheckpointPosition(int checkpointID)
	{
		return m_checkpoints[checkpointID % m_checkpoints.Length].position;
	}
	
	/// <summary>
	/// Unnormalised vector to the next checkpoint, wrapping after the last: with 10 checkpoints id
	/// 9 points to checkpoint 0. checkpointID itself is not wrapped.
	/// </summary>
	public Vector3 GetDirectionToNextCheckpoint(int checkpointID)
	{
		return ( m_checkpoints[(checkpointID+1) % m_checkpoints.Length].position - m_checkpoints[checkpointID].position );
	}
	
	/// <summary>
	/// Places the car near the checkpoint before its current one, shifted sideways by up to 4 units
	/// to a random side. If the spot is within about 1.41 units of any recorded car position, its
	/// own included, it moves back along the track by up to 2 units and rechecks, at most 3 times.
	/// It returns false if a respawn already happened this frame or no clear spot was found.
	/// </summary>
	public bool TryRespawnCar(CEVehicle carToRespawn)
	{
		if(m_hasRespawnACar)
		{
			return false;
		}
		
		Vector3 prevCheckpointPos = m_checkpoints[ ( carToRespawn.m_currentCheckpoint.id - 1 + m_checkpoints.Length) % m_checkpoints.Length ].position;
		Vector3 checkpointPos = m_checkpoints[ carToRespawn.m_currentCheckpoint.id ].position;
		
		Vector3 checkpointToCheckpointVec = checkpointPos - prevCheckpointPos;
		
		Vector3 respawningPosition = prevCheckpointPos;
		
		Vector3 checkpointNormalizedDir = checkpointToCheckpointVec.normalized;
		// For a direction along +Z this gives +X, the track's right-hand side.
		Vector3 checkpointRightDir = -Vector3.Cross(checkpointNormalizedDir, Vector3.up);
		
		// Mathf.Sign returns 1 for 0, so the right side is picked whenever the random value is not
		// negative.
		respawningPosition += checkpointRightDir * Mathf.Sign( Random.Range(-1f,1f) ) * Random.Range(0f, 4f);
		
		int retryIdx = 0;
		bool isValid = false;
		while(	retryIdx < 3 && !isValid)
		{
			isValid = true;
			for(int i=0; i<m_vehicles.Length; i++)
			{
				if((respawningPosition - m_carPositions[i]).sqrMagnitude < 2f)
				{
					isValid = false;
					respawningPosition += -checkpointNormalizedDir * Random.Range(0f, 2f);
					
					retryIdx++;
					break;
				}
			}
		}
		
		if(isValid)
		{
			m_hasRespawnACar = true;
			carToRespawn.RespawnCar(respawningPosition, checkpointPos);
		}
			
		return isValid;
	}
	
	public CEVehicle GetPlayerCar()
	{
		return m_player;
	}
	
	/// <summary>
	/// Mutes every vehicle's sound manager and stops ambient sounds; OnResume undoes both.
	/// </summary>
	public void OnPause()
	{
		foreach (CEVehicle car in m_vehicles)
		{
			car.GetComponent<CEIVehicleSoundManager>().Mute(true);
		}
		
		CEAmbientSound.StopAmbientSounds();
	}
	
	public void OnResume()
	{
		foreach (CEVehicle car in m_vehicles)
		{
			car.GetComponent<CEIVehicleSoundManager>().Mute(false);
		}
		
		CEAmbientSound.ResumeAmbientSounds();
	}

	public void OnCollectibleCollected()
	{
		// The counter increments only when the HUD has a collectible text, so otherwise
		// GetCollectedCollectibles stays at 0.
		if(m_collectiblesText != null)
		{
			m_collectiblesCnt++;
			m_collectiblesText.Text = "+ " + m_collectiblesCnt;
		}
	}

	public int GetCollectedCollectibles()
	{
		return m_collectiblesCnt;
	}

	public void OnInputTypeChanged()
	{
		Singleton<CEGameButtonsManager>.Instance.ChangeConfig();
		m_player.OnInputTypeChanged();
	}

	public void OnTurboUsed()
	{
		if(m_availableTurboText != null)
		{
		    m_availableTurboText.Text = m_player.GetBehaviour().GetAvailableTurbo().ToString();
		}
	}

	public SpriteText GetTurboNumberText()
	{
		return m_availableTurboText;
	}
}

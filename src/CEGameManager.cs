/*
 * Holds the race mode's configuration in serialized arrays and keeps player progress in
 * PlayerPrefs keys. Configuration is read through instance getters, while progress goes through
 * static methods, several of which reach Singleton<CEGameManager>.Instance and so need the manager
 * to exist. Most progress getters write a default and save when their key is missing, so reading
 * has side effects. Loading a level goes through SetTrackToLoad and then OnLevelWasLoaded, which
 * instantiates the world and track prefabs and hands the track to CETrackManager. A parallel set
 * of '+' keys and methods serves a separate mode, active while the last buyable vehicle is
 * selected.
 */
using UnityEngine;
using System;
using GameDifficulty = CEOptionsManager.Difficulty;

/**
* Hold the settings of the game mode (levels, vehicles, items) and the player's saved progress
*/
public class CEGameManager : Singleton<CEGameManager> {
	/// <summary>
	/// Money value written the first time GetMoney finds no saved amount.
	/// </summary>
	public const float C_BASE_MONEY_COUNT = 0f;
	/// <summary>
	/// GetItemCnt writes this as the starting count for every item id that has no saved count, not
	/// only for the turbo item 0.
	/// </summary>
	public const int C_MAX_TURBO_COUNT = 10;

    #region public members

	// Index of GUI layer
	[SerializeField]
	private int m_GUILayerIndex;

    public bool m_mustBuyVehiclesInOrder;

    // Contain all info about level in game mode
    [SerializeField]
    private LevelInfo[] m_levelsInfo;

    // Contain all info about playable vehicles in game mode
    [SerializeField]
    private VehicleInfo[] m_playableVehiclesInfo;

    // Contain all info about AI vehicles in game mode
    [SerializeField]
    private VehicleInfo[] m_opponentsVehiclesInfo;

    // Contain all info on count down settings in game mode
    [SerializeField]
    private CountDownSettings m_countdownSettings;

	/// <summary>
	/// Chooses how completion scores are derived; POSITON is the only value, so the completion
	/// getters convert a best race position into a score.
	/// </summary>
	[SerializeField]
	private LevelCompletionType m_levelCompletionType;

	public enum AwardGainType{ADDING, CHOSE};
	public AwardGainType m_awardGainType = AwardGainType.CHOSE;

	public enum LevelCompletionType{POSITON};

	/// <summary>
	/// Garage vehicles in order; the last entry also switches the game into plus mode when
	/// selected, and it supplies the AI characteristics there.
	/// </summary>
	[SerializeField]
	private BuyableVehicle[] m_buyableVehicles;

	/// <summary>
	/// Its length is what GetItemsCnt reports.
	/// </summary>
	public PurchasableItemInfo[] m_itemsInfo;

	// Path to result popup prefab which display results in the end of game mode
    public string m_pathToResultPopupPrefab = "CarEngine/Prefabs/GUI/ResultPopup";

	// Path to result end game screen prefab.
	public string m_pathToResultEndGameScreenPrefab = "CarEngine/Prefabs/GUI/EndGameScreen";

	// Path to prefab of input choice menu
	public string m_pathToInputChoicePrefab = "CarEngine/Prefabs/GUI/InputChoicePopup";

	// Path to prefab which contains world
	public string m_pathToWorldPrefab = "Worlds";

    // Path to prefab which contains track
    public string m_pathToTracksPrefab = "Generated Tracks";

    // Path to prefab which contains track parts
    public string m_pathToTrackPartsPrefab = "Track Parts";

	// Path to track starting line prefab
	public string m_pathToTrackStartingLine = "Starting line/StartingLine";

    // Path to prefab which contains vehicles previews
    public string m_pathToVehiclesPreviewPrefab = "Cars Preview";
	
	// check at loading that collectible can be instantiated from those names in resources (add or remove these if needed)
	public string[] m_collectiblePrefabNames;

    // path to the directory that contains vehicle materials. This is used to import legacy vehicle materials. You have to change this path if you modify it
    public string m_vehicleMaterialsPath;

    // should display input choice panel on start (for Android and iOs only)
    public bool m_displayInputChoicePrefab;

 	// store last track created
	private TGTrackContainer m_lastLoadedTrack;
	/// <summary>
	/// Zero-based index into m_levelsInfo, stored by SetTrackToLoad and read by OnLevelWasLoaded;
	/// it is turned into a one-based level number only for the plus lookup.
	/// </summary>
	private int m_lastTrackIdxLoaded;

	/// <summary>
	/// When set, GetTrackResults moves an old single best position into the per-difficulty keys the
	/// first time a level shows no easy result.
	/// </summary>
	[SerializeField]
	private bool m_useLegacySaves;

	public bool m_mustCheckWaterMeshes;

	#endregion

	#region abstract and virtual methods

    #endregion

    #region public methods

	/**
	 * Keep a single game manager alive across scenes
	 */
	public override void InitializeComponent() {
        if (Singleton<CEGameManager>.Instance != null && Singleton<CEGameManager>.Instance != this) {
			DestroyImmediate (this.gameObject);
		} else {
            DontDestroyOnLoad(this.gameObject);
		}	
	}

	/// <summary>
	/// Clears each configuration array's slots and then nulls the field; the null checks let this
	/// run even when an array was never assigned.
	/// </summary>
	void OnDestroy() {
		m_lastLoadedTrack = null;
		if (m_levelsInfo != null) {
			Array.Clear (m_levelsInfo, 0, m_levelsInfo.Length);
			m_levelsInfo = null;
		}
		if (m_playableVehiclesInfo != null) {
			Array.Clear (m_playableVehiclesInfo, 0, m_playableVehiclesInfo.Length);
			m_playableVehiclesInfo = null;
		}
		if (m_opponentsVehiclesInfo != null) {
			Array.Clear (m_opponentsVehiclesInfo, 0, m_opponentsVehiclesInfo.Length);
			m_opponentsVehiclesInfo = null;
		}
		m_countdownSettings = null;
		if (m_buyableVehicles != null) {
			Array.Clear(m_buyableVehicles, 0, m_buyableVehicles.Length);
			m_buyableVehicles = null;
		}
		if (m_collectiblePrefabNames != null) {
			m_collectiblePrefabNames = null;
		}
		m_lastLoadedTrack = null;
	}

	/// <summary>
	/// Used by GetLastUnlockedLevel and GetLastUnlockedLevelPlus to cap the saved level.
	/// </summary>
	public int GetLevelsNumber() {
		return m_levelsInfo.Length;
	}
	
	/// <summary>
	/// Gathers lock state, best time and per-difficulty completion scores for a one-based level
	/// number, and each getter may write defaults. isLevelCompleted needs an easy score above 0,
	/// which means an easy best position of 1 to 3.
	/// </summary>
	public static TrackResultInfo GetTrackResults(int levelNumber) {
		TrackResultInfo trackResultInfo = new TrackResultInfo();
		trackResultInfo.levelID = levelNumber;
		trackResultInfo.isLevelLocked = IsLevelLocked (levelNumber);
		trackResultInfo.bestTime = GetLevelBestTime (levelNumber);
		trackResultInfo.levelCompletionEasy = GetLevelCompletionForDifficulty (levelNumber, (int) GameDifficulty.EASY);
		// In legacy mode an easy score below 0 means there is no per-difficulty record yet, so the
		// old best position is moved over and the easy score is read again.
		if(Singleton<CEGameManager>.Instance.m_useLegacySaves && trackResultInfo.levelCompletionEasy < 0) {
			TryUpdateLevelCompletion(levelNumber);
			trackResultInfo.levelCompletionEasy = GetLevelCompletionForDifficulty (levelNumber, (int) GameDifficulty.EASY);
		}
		trackResultInfo.levelCompletionMedium = GetLevelCompletionForDifficulty (levelNumber, (int) GameDifficulty.MEDIUM);
		trackResultInfo.levelCompletionHard = GetLevelCompletionForDifficulty (levelNumber, (int) GameDifficulty.HARD);
		trackResultInfo.isLevelCompleted = trackResultInfo.levelCompletionEasy > 0;
		return trackResultInfo;
	}
	
	/// <summary>
	/// Converts the single, non-difficulty best position into a score. Position 1 gives 3, position
	/// 3 gives 1, position 4 gives 0, and a missing record (-1) gives -1.
	/// </summary>
	public static int GetLevelCompletion(int levelNumber) {
		switch(Singleton<CEGameManager>.Instance.m_levelCompletionType) {
			case LevelCompletionType.POSITON:
				int bestPosition = GetLevelBestPosition (levelNumber);
				if (bestPosition < 0) {
					return -1;
				} else {
					return 4 - bestPosition;
				}
		}

		// Fallback for any completion type that has no case.
		return -1;
	}

	/// <summary>
	/// Copies the old best position into the MEDIUM record. Through the cascade in
	/// SetLevelBestPositionPerDifficulty, this also fills EASY when MEDIUM's int value is above
	/// EASY's. Nothing happens once an easy record exists.
	/// </summary>
	public static void TryUpdateLevelCompletion(int levelNumber) {
		if(Singleton<CEGameManager>.Instance.m_levelCompletionType == LevelCompletionType.POSITON && GetLevelCompletionForDifficulty(levelNumber, (int) GameDifficulty.EASY) < 0) {
			SetLevelBestPositionPerDifficulty(levelNumber, GetLevelBestPosition (levelNumber), (int) GameDifficulty.MEDIUM);
		}
	}

	/// <summary>
	/// Uses the same 4 - position scoring as GetLevelCompletion, but on the record of one
	/// difficulty, passed as the int value of the difficulty enum.
	/// </summary>
	public static int GetLevelCompletionForDifficulty(int levelNumber, int difficulty) {
		switch(Singleton<CEGameManager>.Instance.m_levelCompletionType) {
			case LevelCompletionType.POSITON:
				int bestPosition = GetLevelBestPositionPerDifficulty (levelNumber, difficulty);
				if (bestPosition < 0) {
					return -1;
				} else {
					return 4 - bestPosition;
				}
		}
		
		return -1;
	}

	/**
	 * Get is the level locked or not
	 * 
	 * @param levelNumber level number
	 */
	public static bool IsLevelLocked(int levelNumber) {
		// The first query creates the key: level 1 is saved unlocked (0) and any other level
		// locked (1), so later calls return the stored value.
		if (PlayerPrefs.HasKey ("Locked-" + levelNumber)) {
			return PlayerPrefs.GetInt ("Locked-" + levelNumber) == 1;
		} else if(levelNumber == 1) {
			PlayerPrefs.SetInt ("Locked-" + levelNumber, 0);
			PlayerPrefs.Save ();
			return false;
		}else {
			PlayerPrefs.SetInt ("Locked-" + levelNumber, 1);
			PlayerPrefs.Save ();
			return true;
		}	
	}

	public static void SetLevelLocked(int levelNumber, bool locked) {
		PlayerPrefs.SetInt ("Locked-" + levelNumber, locked? 1 : 0);
		PlayerPrefs.Save ();
	}

	/**
	 * Get the best time in milliseconds per lap to complete a level
	 * 
	 * @param levelNumber level number
	 */
	public static int GetLevelBestTime(int levelNumber) {
		if (PlayerPrefs.HasKey ("BestTime-" + levelNumber)) {
			return PlayerPrefs.GetInt ("BestTime-" + levelNumber);
		}

		// A missing best time is saved as int.MaxValue, so any real time compares as better.
		PlayerPrefs.SetInt ("BestTime-" + levelNumber, int.MaxValue);
		PlayerPrefs.Save ();
		
		return int.MaxValue;		
	}
	
	public static void SetLevelBestTime(int levelNumber, int timeInMilliSecond) {
		PlayerPrefs.SetInt ("BestTime-" + levelNumber, timeInMilliSecond);
		PlayerPrefs.Save ();
	}

	/**
	 * Get the best position to win a track
	 * 
	 * @param levelNumber level number
	 */
	public static int GetLevelBestPosition(int levelNumber) {
		if (PlayerPrefs.HasKey ("BestPosition-" + levelNumber)) {
			return PlayerPrefs.GetInt ("BestPosition-" + levelNumber);
		}
		
		// -1 marks that no position has been recorded; the completion getters turn it into -1.
		PlayerPrefs.SetInt ("BestPosition-" + levelNumber, -1);
		PlayerPrefs.Save ();
		
		return -1;		
	}
	
	public static void SetLevelBestPosition(int levelNumber, int bestPosition) {
		PlayerPrefs.SetInt ("BestPosition-" + levelNumber, bestPosition);
		PlayerPrefs.Save ();
	}

	public static int GetLevelBestPositionPerDifficulty(int levelNumber, int difficulty) {
		// The key joins the difficulty's int value and the level number, so difficulty 1 and level
		// 3 read "BestPosition-1-3".
		if (PlayerPrefs.HasKey ("BestPosition-" + difficulty + "-" + levelNumber)) {
			return PlayerPrefs.GetInt ("BestPosition-" + difficulty + "-" + levelNumber);
		}
		
		PlayerPrefs.SetInt ("BestPosition-" + difficulty + "-" + levelNumber, -1);
		PlayerPrefs.Save ();
		
		return -1;		
	}
	
	public static void SetLevelBestPositionPerDifficulty(int levelNumber, int bestPosition, int difficulty) {
		// Easy
		if (difficulty > (int) GameDifficulty.EASY) {
			// A result at a higher difficulty also counts for each lower one. EASY, and then
			// MEDIUM, are updated only if they are unset or beaten, where a smaller position is
			// better.
			int currentBestPosition = GetLevelBestPositionPerDifficulty (levelNumber, (int) GameDifficulty.EASY);
			if (currentBestPosition < 0 || bestPosition < currentBestPosition) {
				PlayerPrefs.SetInt ("BestPosition-" + (int) GameDifficulty.EASY + "-" + levelNumber, bestPosition);
			}
			
			// Medium
			if (difficulty > (int) GameDifficulty.MEDIUM) {
				currentBestPosition = GetLevelBestPositionPerDifficulty (levelNumber, (int) GameDifficulty.MEDIUM);
				if (currentBestPosition < 0 || bestPosition < currentBestPosition) {
					PlayerPrefs.SetInt ("BestPosition-" + (int) GameDifficulty.MEDIUM + "-" + levelNumber, bestPosition);
				}
			}
		}

		// The requested difficulty itself is always overwritten. Example: HARD with position 2,
		// EASY at 3 and MEDIUM at 1 gives EASY 2, MEDIUM 1 and HARD 2.
		PlayerPrefs.SetInt ("BestPosition-" + difficulty + "-" + levelNumber, bestPosition);
		// This Save also flushes the lower-difficulty writes above, which do not save by
		// themselves.
		PlayerPrefs.Save ();
	}

	/**
	 * Add the specified amount of money to money count in game
	 * 
	 * @param moneyAdded money to add 
	 */
	public static void AddMoney(float moneyAdded) {
		// Reads the saved float, adds to it and writes it back; a negative amount subtracts.
		SetMoney (GetMoney () + moneyAdded);
	}

	/**
	 * Set the amount of money in money count in game
	 * 
	 * @param money money to set
	 */
	public static void SetMoney(float money) {
		PlayerPrefs.SetFloat ("Money", money);
		PlayerPrefs.Save ();
	}
	
	public static float GetMoney() {
		// A missing balance is saved as C_BASE_MONEY_COUNT before it is returned.
		if (!PlayerPrefs.HasKey ("Money")) {
			SetMoney(C_BASE_MONEY_COUNT);
			return C_BASE_MONEY_COUNT;
		} 

		return PlayerPrefs.GetFloat ("Money");
	}

	public static int GetTurboCnt() {
		// Turbo is stored as the item with id 0, under key "item-0".
		return GetItemCnt (0);
	}

	public static void SetTurboCnt(int itemCnt) {
		SetItemCnt (0, itemCnt);
	}

	public static int GetItemCnt(int itemId) {
		// Any item without a saved count starts at C_MAX_TURBO_COUNT, which is saved right away.
		if (!PlayerPrefs.HasKey ("item-" + itemId)) {
			SetItemCnt (itemId, C_MAX_TURBO_COUNT);
			return C_MAX_TURBO_COUNT;
		} 
		
		return PlayerPrefs.GetInt ("item-" + itemId);
	}
	
	public static void SetItemCnt(int itemId, int itemCnt) {
		PlayerPrefs.SetInt ("item-" + itemId, itemCnt);
		PlayerPrefs.Save ();
	}

	public static int GetLastUnlockedLevel() {
		if (PlayerPrefs.HasKey ("LastUnlocked")) {
			// The saved value is capped at the level count minus one when read, so with 5 levels a
			// stored 7 reads as 4.
			return Mathf.Min (Singleton<CEGameManager>.Instance.GetLevelsNumber() - 1, PlayerPrefs.GetInt ("LastUnlocked"));
		}
		
		// With no saved value, level 1 is recorded and returned.
		SetLastUnlockedLevel (1);
		return 1;		
	}
	
	public static void SetLastUnlockedLevel(int lastLevelUnlocked) {
		PlayerPrefs.SetInt ("LastUnlocked", lastLevelUnlocked);
		PlayerPrefs.Save ();
	}
	
	public static void TryUpdateLastUnlockedLevel(int lastLevelUnlocked) {
		// This can only raise the saved value. The comparison uses the capped read, so with 5
		// levels and 4 reported, passing 6 still writes 6 while reads stay at 4.
		if (GetLastUnlockedLevel() < lastLevelUnlocked) {
			SetLastUnlockedLevel(lastLevelUnlocked);
		}
	}

	/**
	 * Get the GUI Layer index of the game mode
	 * 
	 * @return the index of the GUI Layer
	 */
	public int GetGUILayerIndex() {
		return m_GUILayerIndex;
	}

	/**
	 * Get player's car info
	 * 
	 * @param index vehicle index (begin at 0)
	 * @return structure containing player's car info
	 */
	public VehicleInfo GetPlayerCarInfo(int index = 0) {
		// The index is zero-based; an out-of-range index throws.
		return m_playableVehiclesInfo[index];
	}

	/**
	 * Get AI's car info
	 * 
	 * @return structure containing AI's car info
	 */
	public VehicleInfo GetAICarInfo(int aiIndex) {
		return m_opponentsVehiclesInfo [aiIndex];
	}

	/**
	 * Get the number of AI cars in a game
	 * 
	 * @return number of AI's car infos
	 */
	public int GetAICarCount() {
		return m_opponentsVehiclesInfo.Length;
	}

	/**
	 * Get structure to launch and customise the count down (in non race mode)
	 * 
	 * @return structure containing count down settings
	 */
	public CountDownSettings GetCountdownSettings() {
		return m_countdownSettings;
	}

	/**
	 * Get level info 
	 * 
	 * @param idx level index to get info
	 * @return level structure containing level info
	 */
	public LevelInfo GetLevelInfo(int idx) {
        // Takes a one-based level number: idx 1 returns m_levelsInfo[0].
        return m_levelsInfo[idx - 1];
	}

	/**
	 * Get the current level info 
	 * 
	 * @return level structure containing level info
	 */
	public LevelInfo GetCurrentLevelInfo() {
		// CESceneManager's track index is treated as one-based here, matching GetLevelInfo.
		return m_levelsInfo[Singleton<CESceneManager>.Instance.GetTrackIdx() - 1];
	}

	public void SetTrackToLoad(int trackIdx) {
		// Expects a zero-based index, because OnLevelWasLoaded indexes m_levelsInfo with it
		// directly; it must be set before the level scene loads.
		m_lastTrackIdxLoaded = trackIdx;
	}

	void OnLevelWasLoaded(int level) {
		// Scenes with build index 0 or 1 load no world or track; only build index 2 and above
		// trigger loading.
		if(level <= 1) {
			return;
		}

		LevelInfo levelInfo = null;
		// Plus mode turns the stored zero-based index into the one-based number that
		// GetLevelInfoPlus expects, so SetTrackToLoad(0) reads m_levelsInfo[0] either way.
		if(IsInGamePlusMode()) {
			levelInfo = GetLevelInfoPlus(m_lastTrackIdxLoaded + 1);
		} else {
			levelInfo = m_levelsInfo [m_lastTrackIdxLoaded];
		}

		// Prefabs are loaded by name from Resources under the configured folder, as in "Worlds/" +
		// worldPrefabName; a missing prefab only logs an error.
		GameObject loadedWorld = Resources.Load(m_pathToWorldPrefab + "/" + levelInfo.worldPrefabName) as GameObject;
		if(loadedWorld == null) {
			Debug.LogError("no world loaded");
		} else {
			UnityEngine.Object.Instantiate (loadedWorld);
		}
		
		GameObject trackToLoad = Resources.Load(m_pathToTracksPrefab + "/" + levelInfo.trackPrefabName) as GameObject;
		if(trackToLoad == null) {
			Debug.LogError("no track loaded");
		} else {
			// The track's TGTrackContainer is kept so it can be reached through
			// GetLastLoadedTrack.
			m_lastLoadedTrack = (UnityEngine.Object.Instantiate(trackToLoad) as GameObject).GetComponent<TGTrackContainer>();
		}
		
		// tell track to generate parts
		if(m_lastLoadedTrack != null) {
			m_lastLoadedTrack.LoadTrack();
		}

		// Vehicles are placed only after LoadTrack has built the parts, and only when a
		// CETrackManager exists.
		if(Singleton<CETrackManager>.Instance != null) {
			Singleton<CETrackManager>.Instance.LoadVehicles(m_lastLoadedTrack);
		}
	}

	public TGTrackContainer GetLastLoadedTrack() {
		return m_lastLoadedTrack;
	}

	/// <summary>
	/// The first call saves the flag and returns true; every later call, in this session or after,
	/// returns false.
	/// </summary>
	public static bool IsPlayingFirstTime() {
		if (PlayerPrefs.HasKey ("hasPlayed")) {
			return false;
		}
		
		PlayerPrefs.SetInt ("hasPlayed", 1);
		PlayerPrefs.Save ();
		return true;
	}

	/// <summary>
	/// Maps a completion score to an award of the level from CESceneManager's current track index.
	/// A score of 1 pays awardLevel1, 2 pays awardLevel2, 3 or more pays awardLevel3, and below 1
	/// pays 0. Since scores are 4 - position, first place pays awardLevel3 (5000 by default).
	/// </summary>
	public float GetAwardForLevel(int levelID, int levelCompletion) {
		if(levelCompletion < 1) {
			return 0;
		}

		LevelInfo levelInfo = GetCurrentLevelInfo ();
		if (levelCompletion == 1) {
			return levelInfo.awardLevel1;
		} else if(levelCompletion == 2) {
			return levelInfo.awardLevel2;
		} else {
			return levelInfo.awardLevel3;
		}
	}

	public int GetBuyableVehicleCnt() {
		return m_buyableVehicles.Length;
	}

    public bool IsVehicleAppearingInGarage(int vehicleIdx) {
        // A vehicle inside the array is hidden only when its price is negative and
        // CEOptionsManager reports it unavailable; an index past the end is never shown.
        if(vehicleIdx < m_buyableVehicles.Length) {
			if(m_buyableVehicles[vehicleIdx].moneyToBuy < 0f && !CEOptionsManager.IsVehicleAvailable(vehicleIdx)) {
				return false;
			}
			return true;
		}

		return false;
    }

	public BuyableVehicle GetBuyableVehicle(int idx) {
		// An index past the end returns null instead of throwing.
		if(idx > m_buyableVehicles.Length - 1) {
			return null;
		}
		
		return m_buyableVehicles [idx];
	}

	public int GetItemsCnt() {
		return m_itemsInfo.Length;
	}

	public static bool IsGameFinished() {
		// Defaults to 0, so the game counts as unfinished until SetGameFinished runs.
		return PlayerPrefs.GetInt("Finished", 0) == 1;
	}

	public static void SetGameFinished() {
		PlayerPrefs.SetInt("Finished", 1);
		PlayerPrefs.Save ();
	} 

	public static bool IsInGamePlusMode() {
		// Plus mode is active exactly when the selected vehicle is the last buyable vehicle.
		return CEOptionsManager.GetSelectedVehicle() == Singleton<CEGameManager>.Instance.m_buyableVehicles.Length - 1;
	}

	/// <summary>
	/// Builds a plus-mode level from a copy of the last level's settings (laps, opponents, awards,
	/// prices). It takes the scene, track, world and textures of the one-based level idx, and the
	/// AI characteristics of the last buyable vehicle by reference. For example, with 5 levels, idx
	/// 2 races level 2's track under level 5's rules.
	/// </summary>
	public CEGameManager.LevelInfo GetLevelInfoPlus(int idx) {
		LevelInfo levelToGet = m_levelsInfo [idx - 1];
		LevelInfo levelInfo = new LevelInfo(m_levelsInfo[m_levelsInfo.Length - 1]);
		levelInfo.environmentTexturesToLoad = levelToGet.environmentTexturesToLoad;
		levelInfo.sceneIdx = levelToGet.sceneIdx;
		levelInfo.trackPrefabName = levelToGet.trackPrefabName;
		levelInfo.worldPrefabName = levelToGet.worldPrefabName;
		levelInfo.AICharacs = m_buyableVehicles [m_buyableVehicles.Length - 1].characteristics;
		return levelInfo;
	}
	
	public CEGameManager.LevelInfo GetCurrentLevelInfoPlus() {
		// Uses the same one-based track index as GetCurrentLevelInfo.
		return GetLevelInfoPlus(Singleton<CESceneManager>.Instance.GetTrackIdx());
	}

	/// <summary>
	/// Uses the same 4 - position scoring as GetLevelCompletion, read from the plus-mode position
	/// key.
	/// </summary>
	public static int GetLevelCompletionPlus(int levelNumber) {
		switch(Singleton<CEGameManager>.Instance.m_levelCompletionType) {
			case LevelCompletionType.POSITON:
				int bestPosition = GetLevelBestPositionPlus (levelNumber);
				if (bestPosition < 0) {
					return -1;
				} else {
					return 4 - bestPosition;
				}
		}
		
		return -1;
	}

	public static bool IsLevelLockedPlus(int levelNumber) {
		// Plus-mode lock keys use the "Locked+-" prefix and the same defaults as IsLevelLocked:
		// level 1 open and the others locked.
		if (PlayerPrefs.HasKey ("Locked+-" + levelNumber)) {
			return PlayerPrefs.GetInt ("Locked+-" + levelNumber) == 1;
		} else if(levelNumber == 1) {
			PlayerPrefs.SetInt ("Locked+-" + levelNumber, 0);
			PlayerPrefs.Save ();
			return false;
		}else {
			PlayerPrefs.SetInt ("Locked+-" + levelNumber, 1);
			PlayerPrefs.Save ();
			return true;
		}	
	}
	
	public static void SetLevelLockedPlus(int levelNumber, bool locked) {
		PlayerPrefs.SetInt ("Locked+-" + levelNumber, locked? 1 : 0);
		PlayerPrefs.Save ();
	}

	public static int GetLevelBestTimePlus(int levelNumber) {
		if (PlayerPrefs.HasKey ("BestTime+-" + levelNumber)) {
			return PlayerPrefs.GetInt ("BestTime+-" + levelNumber);
		}
		
		PlayerPrefs.SetInt ("BestTime+-" + levelNumber, int.MaxValue);
		PlayerPrefs.Save ();
		
		return int.MaxValue;		
	}
	
	public static void SetLevelBestTimePlus(int levelNumber, int timeInMilliSecond) {
		PlayerPrefs.SetInt ("BestTime+-" + levelNumber, timeInMilliSecond);
		PlayerPrefs.Save ();
	}
	
	public static int GetLevelBestPositionPlus(int levelNumber) {
		if (PlayerPrefs.HasKey ("BestPosition+-" + levelNumber)) {
			return PlayerPrefs.GetInt ("BestPosition+-" + levelNumber);
		}
		
		PlayerPrefs.SetInt ("BestPosition+-" + levelNumber, -1);
		PlayerPrefs.Save ();
		
		return -1;		
	}
	
	public static void SetLevelBestPositionPlus(int levelNumber, int bestPosition) {
		PlayerPrefs.SetInt ("BestPosition+-" + levelNumber, bestPosition);
		PlayerPrefs.Save ();
	}
	
	public static int GetLastUnlockedLevelPlus() {
		if (PlayerPrefs.HasKey ("LastUnlocked+")) {
			// Applies the same cap as GetLastUnlockedLevel to the plus-mode key.
			return Mathf.Min (Singleton<CEGameManager>.Instance.GetLevelsNumber() - 1, PlayerPrefs.GetInt ("LastUnlocked+"));
		}
		
		SetLastUnlockedLevelPlus (1);
		return 1;		
	}
	
	public static void SetLastUnlockedLevelPlus(int lastLevelUnlocked) {
		PlayerPrefs.SetInt ("LastUnlocked+", lastLevelUnlocked);
		PlayerPrefs.Save ();
	}
	
	public static void TryUpdateLastUnlockedLevelPlus(int lastLevelUnlocked) {
		if (GetLastUnlockedLevelPlus() < lastLevelUnlocked) {
			SetLastUnlockedLevelPlus(lastLevelUnlocked);
		}
	}
	
	/// <summary>
	/// Plus mode keeps one position per level, so only the easy score is filled, and the medium and
	/// hard scores stay at the struct default 0.
	/// </summary>
	public static TrackResultInfo GetTrackResultsPlus(int levelNumber) {
		TrackResultInfo trackResultInfo = new TrackResultInfo();
		trackResultInfo.levelID = levelNumber;
		trackResultInfo.isLevelLocked = IsLevelLockedPlus (levelNumber);
		trackResultInfo.bestTime = GetLevelBestTimePlus (levelNumber);
		trackResultInfo.levelCompletionEasy = GetLevelCompletionPlus (levelNumber);
		trackResultInfo.isLevelCompleted = trackResultInfo.levelCompletionEasy > 0;
		return trackResultInfo;
	}

	public static int GetPreferredCameraView() {
		// Returns view 0 when no preference is saved.
		return PlayerPrefs.GetInt ("CameraView", 0);
	}
	
	public static void SetPreferredCameraView(int cameraViewIdx) {
		PlayerPrefs.SetInt ("CameraView", cameraViewIdx);
		PlayerPrefs.Save ();
	}

	#endregion
	
    #region private and protected methods


    #endregion


    #region nested classes

    [System.Serializable]
	public class OpponentInfo {
        public int opponentCarInfoIndex;
		public bool useMaxSpeed = true;
    }

    [System.Serializable]
	public class LevelInfo {
		public int sceneIdx = 2;
		public string worldPrefabName;
		public string environmentTexturesToLoad;
		public string trackPrefabName;
		public int lapsToWin = 3;
        public OpponentInfo[] opponents;
		public float[] playerCharacs;
		/// <summary>
		/// Replaced by the last buyable vehicle's characteristics in plus mode.
		/// </summary>
		public float[] AICharacs = new float[]{ 200, 1 };
		public int minPosToWin = 1;
		public float[] itemsPrices;
		/// <summary>
		/// Chosen by completion score in GetAwardForLevel: score 1 pays awardLevel1, 2 pays
		/// awardLevel2 and 3 pays awardLevel3.
		/// </summary>
		public float awardLevel1 = 500;
		public float awardLevel2 = 2000;
		public float awardLevel3 = 5000;
		public float collectibleValue = 1f;

		/// <summary>
		/// Copies the values and clones each array, so changing the copy's arrays leaves the source
		/// intact. The clone is shallow, so the OpponentInfo objects are shared. Every array on the
		/// source must be non-null, or the Clone call throws.
		/// </summary>
		public LevelInfo(LevelInfo source) {
			sceneIdx = source.sceneIdx;
			worldPrefabName = source.worldPrefabName;
			environmentTexturesToLoad = source.environmentTexturesToLoad;
			trackPrefabName = source.trackPrefabName;
			lapsToWin = source.lapsToWin;
			opponents = (OpponentInfo[]) source.opponents.Clone();
			playerCharacs = (float[]) source.playerCharacs.Clone();
			AICharacs = (float[]) source.AICharacs.Clone();
			minPosToWin = source.minPosToWin;
			awardLevel1 = source.awardLevel1;
			awardLevel2 = source.awardLevel2;
			awardLevel3 = source.awardLevel3;
			collectibleValue = source.collectibleValue;
			itemsPrices = (float[]) source.itemsPrices.Clone();
		}

		/// <summary>
		/// The finalizer drops the array references; it runs whenever the garbage collector
		/// finalizes the object.
		/// </summary>
		~LevelInfo() {
			if (opponents != null) {
				Array.Clear (opponents, 0, opponents.Length);
				opponents = null;
			}
			
			playerCharacs = null;
			AICharacs = null;
			itemsPrices = null;
		}
	}

    [System.Serializable]
	public class VehicleInfo {
        public string prefabName;
		public string[] materialsName;
	}

    [System.Serializable]
    public class CountDownSettings {
		public float timeBeforeGo = 5f;
	}

    [System.Serializable]
	public class BuyableVehicle {
		public string previewPrefabName;
		public string vehicleName;
		public string[] materialsName;
		/// <summary>
		/// A negative price together with an unavailable vehicle hides the vehicle from the garage,
		/// as IsVehicleAppearingInGarage checks.
		/// </summary>
		public float moneyToBuy;
		/// <summary>
		/// For the last buyable vehicle, this array becomes the AI characteristics in plus mode.
		/// </summary>
		public float[] characteristics = new float[]{ 200, 1 };

		public BuyableVehicle() {
		}

		/// <summary>
		/// Copies the material name and characteristic arrays into new arrays; both must be
		/// non-null on the source.
		/// </summary>
		public BuyableVehicle(BuyableVehicle otherVehicle) {
			previewPrefabName = otherVehicle.previewPrefabName;
			vehicleName = otherVehicle.vehicleName;
			materialsName = new string[otherVehicle.materialsName.Length];
			Array.Copy(otherVehicle.materialsName, materialsName, otherVehicle.materialsName.Length);
			moneyToBuy = otherVehicle.moneyToBuy;
			characteristics = new float[otherVehicle.characteristics.Length];
			Array.Copy(otherVehicle.characteristics, characteristics, otherVehicle.characteristics.Length);
		}

		~BuyableVehicle() {
			characteristics = null;
		}
	}

	[System.Serializable]
	public class PurchasableItemInfo {
		public string name;
		public int maxItems;
	}

	/// <summary>
	/// Completion fields hold -1 when no position is recorded, and 4 minus the best position
	/// otherwise.
	/// </summary>
	public struct TrackResultInfo {
		public int levelID;
		public int bestTime;
		public bool isLevelLocked;
		public bool isLevelCompleted;
		public int levelCompletionEasy;
		public int levelCompletionMedium;
		public int levelCompletionHard;
	}


	#endregion

}

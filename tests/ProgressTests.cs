/*
 * Checks CEGameManager's static progress calls: lock state, best times and positions per
 * difficulty, the last unlocked level, money and item counts, and the separate Game Plus progress.
 * MakeManager creates a manager with a given level count and legacy-save flag, since the cap and
 * legacy copying depend on both. Every test starts on empty prefs.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// CEGameManager's saved progress, as the level selection, the garage and the race end read it.
/// </summary>
public class ProgressTests : EngineTest
{
	/// <summary>
	/// Builds a manager with levels empty LevelInfo entries and the legacy-save flag set by
	/// reflection.
	/// </summary>
	CEGameManager MakeManager(int levels, bool legacySaves)
	{
		CEGameManager manager = new GameObject("GameManager").AddComponent<CEGameManager>();
		SetField(manager, "m_levelsInfo", new CEGameManager.LevelInfo[levels]);
		SetField(manager, "m_useLegacySaves", legacySaves);
		return manager;
	}

	[Fact]
	public void OnlyTheFirstLevelStartsUnlockedAndTheFirstReadIsSaved()
	{
		MakeManager(3, false);
		Assert.False(CEGameManager.IsLevelLocked(1));
		Assert.True(CEGameManager.IsLevelLocked(2));
		// Reading level 2's default lock state also saves it as 1.
		Assert.Equal(1, PlayerPrefs.GetInt("Locked-2"));
		CEGameManager.SetLevelLocked(2, false);
		Assert.False(CEGameManager.IsLevelLocked(2));

		// An untouched level reads as locked and not completed, with bestTime int.MaxValue and -1
		// for no position.
		CEGameManager.TrackResultInfo fresh = CEGameManager.GetTrackResults(3);
		Assert.True(fresh.isLevelLocked);
		Assert.False(fresh.isLevelCompleted);
		Assert.Equal(int.MaxValue, fresh.bestTime);
		Assert.Equal(-1, fresh.levelCompletionHard);
	}

	[Fact]
	public void ABestPositionOnAHarderDifficultyFillsTheEasierSlotsOnlyWhenBetter()
	{
		MakeManager(3, false);
		CEGameManager.SetLevelBestPositionPerDifficulty(1, 3, (int)CEOptionsManager.Difficulty.EASY);
		// The hard result of 2 beats easy's 3, so it also fills the easy and medium slots.
		CEGameManager.SetLevelBestPositionPerDifficulty(1, 2, (int)CEOptionsManager.Difficulty.HARD);
		Assert.Equal(2, CEGameManager.GetLevelBestPositionPerDifficulty(1, 0));
		Assert.Equal(2, CEGameManager.GetLevelBestPositionPerDifficulty(1, 1));
		// A worse medium result of 4 changes only the medium slot, so easy stays at 2.
		CEGameManager.SetLevelBestPositionPerDifficulty(1, 4, (int)CEOptionsManager.Difficulty.MEDIUM);
		Assert.Equal(2, CEGameManager.GetLevelBestPositionPerDifficulty(1, 0));
		Assert.Equal(4, CEGameManager.GetLevelBestPositionPerDifficulty(1, 1));

		CEGameManager.TrackResultInfo results = CEGameManager.GetTrackResults(1);
		// Completion follows position: 2 gives 2, 4 gives 0, and from the legacy test 1 gives 3.
		Assert.Equal(2, results.levelCompletionEasy);
		Assert.Equal(0, results.levelCompletionMedium);
		Assert.True(results.isLevelCompleted);
	}

	[Fact]
	public void ALegacyBestPositionIsCopiedIntoTheDifficultySlots()
	{
		MakeManager(3, true);
		// The legacy position for level 2 is copied into the easy and medium slots but not into
		// the hard slot.
		CEGameManager.SetLevelBestPosition(2, 1);
		CEGameManager.TrackResultInfo results = CEGameManager.GetTrackResults(2);
		Assert.Equal(3, results.levelCompletionEasy);
		Assert.Equal(3, results.levelCompletionMedium);
		Assert.Equal(-1, results.levelCompletionHard);
	}

	[Fact]
	public void TheLastUnlockedLevelIsCappedAndNeverLowered()
	{
		MakeManager(3, false);
		Assert.Equal(1, CEGameManager.GetLastUnlockedLevel());
		// With three levels, a request for 12 is capped to 2.
		CEGameManager.TryUpdateLastUnlockedLevel(12);
		Assert.Equal(2, CEGameManager.GetLastUnlockedLevel());
		CEGameManager.SetLastUnlockedLevel(2);
		// A lower value never lowers the saved last unlocked level.
		CEGameManager.TryUpdateLastUnlockedLevel(1);
		Assert.Equal(2, PlayerPrefs.GetInt("LastUnlocked"));
	}

	[Fact]
	public void MoneyStartsAtZeroAndItemsAtTheirMaximum()
	{
		// These reads need no manager: money starts at 0, and each item starts at
		// C_MAX_TURBO_COUNT.
		Assert.Equal(0f, CEGameManager.GetMoney());
		CEGameManager.AddMoney(2500000f);
		CEGameManager.AddMoney(-500000f);
		Assert.Equal(2000000f, CEGameManager.GetMoney());
		Assert.Equal(CEGameManager.C_MAX_TURBO_COUNT, CEGameManager.GetTurboCnt());
		CEGameManager.SetTurboCnt(3);
		// SetTurboCnt writes item 0 only, so item 1 is still at the maximum.
		Assert.Equal(3, CEGameManager.GetItemCnt(0));
		Assert.Equal(CEGameManager.C_MAX_TURBO_COUNT, CEGameManager.GetItemCnt(1));
	}

	[Fact]
	public void GamePlusProgressIsKeptApartFromTheNormalOne()
	{
		MakeManager(3, false);
		CEGameManager.SetLevelLocked(2, false);
		CEGameManager.SetLevelBestTime(2, 40000);
		CEGameManager.SetLevelBestPosition(2, 1);
		CEGameManager.TryUpdateLastUnlockedLevel(2);
		// Normal progress on level 2 leaves its Plus lock, time and position at their defaults,
		// and only level 1 starts unlocked in Plus.
		Assert.True(CEGameManager.IsLevelLockedPlus(2));
		Assert.False(CEGameManager.IsLevelLockedPlus(1));
		Assert.Equal(int.MaxValue, CEGameManager.GetLevelBestTimePlus(2));
		Assert.Equal(-1, CEGameManager.GetLevelBestPositionPlus(2));
		Assert.Equal(1, CEGameManager.GetLastUnlockedLevelPlus());
		CEGameManager.SetLevelBestTimePlus(2, 30000);
		// Setting a Plus best time leaves the normal best time at 40000.
		Assert.Equal(40000, CEGameManager.GetLevelBestTime(2));
	}
}

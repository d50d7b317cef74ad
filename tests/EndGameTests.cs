/*
 * Plays level 4 to the end twice, once in the normal game and once in game plus, and checks the
 * end screens and the separate best records for each mode. WinLastLevelRace does each run: it
 * loads the level, caps the speeds, replays the recorded drive from CarRaceTests and asserts a
 * first place.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EndGameTests : GameTest
{
	/// <summary>Level 4's race won on the buttons against slowed opponents, the player at the base car's speed.</summary>
	string WinLastLevelRace(params string[] prefs)
	{
		Start("cars", prefs);
		// The tile "levelTile#2" must lead to track index 4, given the unlock prefs passed in by
		// the caller.
		Run("wait 9", "click playButton", "wait 1", "click levelTile#2", "wait 0.1");
		Assert.Equal(4, Singleton<CESceneManager>.Instance.GetTrackIdx());
		// The opponents' top speed is read before SetTopSpeed slows them to 80. Returning it lets
		// the caller compare the two modes.
		float opponentsSpeed = Opponents().Max(o => o.GetTopSpeed());
		foreach (CEVehicle opponent in Opponents())
			opponent.SetTopSpeed(80f, 1f);
		Player().SetTopSpeed(150f, 1f);
		Run(CarRaceTests.s_winningDrive);
		Assert.Contains("YOU ARE [#77E036]1/4", Run("wait 12", "screen"));
		return opponentsSpeed.ToString();
	}

	static CEVehicle[] Opponents()
	{
		return Object.FindObjectsOfType(typeof(CEAIVehicleController)).Cast<CEAIVehicleController>().Select(c => c.GetComponent<CEVehicle>()).ToArray();
	}

	/// <summary>
	/// The game-plus run sets a normal best time of 1000 through prefs. The test checks that it
	/// stays 1000 while game plus records its own time under 20000 and its own best position.
	/// </summary>
	[Fact]
	public void J18TheLastLevelEndsTheGameAndGamePlusRacesAgainWithItsOwnSaves()
	{
		string normalSpeed = WinLastLevelRace("i Locked-4 0", "i LastUnlocked 4");
		string end = Run("click nextButton", "wait 1", "screen");
		Assert.Contains("endContinueButton", end);
		Assert.DoesNotContain("THE REAL END", end);
		Assert.True(CEGameManager.IsGameFinished());
		Assert.Equal(2, CEOptionsManager.GetSelectedVehicle());
		Assert.True(CEGameManager.IsInGamePlusMode());
		Assert.Contains("playButton", Run("click endContinueButton", "wait 2", "screen"));

		string plusSpeed = WinLastLevelRace("i Locked-4 0", "i LastUnlocked 4", "i CarAvailable-2 1", "i SelectedVehicle 2", "i Locked+-4 0", "i LastUnlocked+ 4", "i BestTime-4 1000");
		Assert.True(float.Parse(plusSpeed) > float.Parse(normalSpeed));
		Assert.Equal(1, CEGameManager.GetLevelBestPositionPlus(4));
		Assert.True(CEGameManager.GetLevelBestTimePlus(4) < 20000);
		Assert.Equal(1000, CEGameManager.GetLevelBestTime(4));
		Assert.Equal(-1, CEGameManager.GetLevelBestPositionPerDifficulty(4, 1));
		string realEnd = Run("click nextButton", "wait 1", "screen");
		Assert.Contains("endTitleText: THE REAL END", realEnd);
		Assert.Contains("YOU FINISHED THE GAME", realEnd);
	}
}

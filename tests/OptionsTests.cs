/*
 * Checks how CEOptionsManager's settings read their defaults, save through PlayerPrefs and come
 * back after an engine reset. Each test starts on an empty data folder from EngineTest.
 */
using UnityEngine;
using Xunit;

public class OptionsTests : EngineTest
{
	[Fact]
	public void OptionsAreSavedAndReadBackAfterARestart()
	{
		// Defaults on empty prefs: sound on, vibrations on, only vehicle 0 available and selected,
		// medium difficulty.
		Assert.False(CEOptionsManager.IsSoundMute());
		Assert.True(CEOptionsManager.IsUsingVibrations());
		Assert.True(CEOptionsManager.IsVehicleAvailable(0));
		Assert.False(CEOptionsManager.IsVehicleAvailable(2));
		Assert.Equal(0, CEOptionsManager.GetSelectedVehicle());
		Assert.Equal((int)CEOptionsManager.Difficulty.MEDIUM, CEOptionsManager.GetDifficulty());

		CEOptionsManager.SetMuteOn(true);
		// Muting also sets the listener volume to 0.
		Assert.Equal(0f, AudioListener.volume);
		CEOptionsManager.SetUsingVibrations(false);
		CEOptionsManager.SetCarAvailable(2);
		CEOptionsManager.SetSelectedVehicle(2);
		CEOptionsManager.SetDifficulty((int)CEOptionsManager.Difficulty.HARD);

		EngineHost.Reset();
		// Reset clears the engine, so the same data folder is set again to reload the saved prefs.
		EngineHost.DataFolder = m_dataFolder;
		Assert.True(CEOptionsManager.IsSoundMute());
		Assert.False(CEOptionsManager.IsUsingVibrations());
		Assert.True(CEOptionsManager.IsVehicleAvailable(2));
		Assert.False(CEOptionsManager.IsVehicleAvailable(1));
		Assert.Equal(2, CEOptionsManager.GetSelectedVehicle());
		Assert.Equal((int)CEOptionsManager.Difficulty.HARD, CEOptionsManager.GetDifficulty());
	}

	[Fact]
	public void DifficultyDefaultIsNotWrittenButOtherFirstReadsAre()
	{
		CEOptionsManager.GetDifficulty();
		CEOptionsManager.IsSoundMute();
		CEOptionsManager.GetSelectedVehicle();
		// Reading the default difficulty writes nothing, while the first reads of mute and
		// selected vehicle store their defaults.
		Assert.False(PlayerPrefs.HasKey("Difficulty"));
		Assert.True(PlayerPrefs.HasKey("Mute"));
		Assert.True(PlayerPrefs.HasKey("SelectedVehicle"));
	}

	[Fact]
	public void TheFirstInputTypeReadGivesTheStoredThreeButtons()
	{
		Assert.Equal((int)CEOptionsManager.InputTypes.BUTTONS_3, CEOptionsManager.GetInputType());
		// The first input type read also stores BUTTONS_3.
		Assert.Equal((int)CEOptionsManager.InputTypes.BUTTONS_3, PlayerPrefs.GetInt("Input"));
	}
}

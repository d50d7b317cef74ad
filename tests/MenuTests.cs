/*
 * Drives the example game through its menu, checking the splash-to-home timing, panel navigation
 * by buttons and Escape, the top bar's money and turbo display, the more-games links and menu
 * sound with mute. Each test starts the game, optionally with saved prefs, and reads the printed
 * screen, sound and URL lines.
 */
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void J1TheSplashLeadsToHomeWithOneGameManager()
	{
		Start("cars");
		// At 7 seconds the splash is still up; by 9 the home scene 1 shows the play button.
		Assert.DoesNotContain("playButton", Run("wait 7", "screen"));
		string home = Run("wait 2", "screen");
		Assert.Contains("scene 1", home);
		Assert.Contains("playButton: Play", home);
		// Only one game manager exists after going from the splash to home.
		Assert.Single(Object.FindObjectsOfType(typeof(CEGameManager)));
	}

	[Fact]
	public void J2PanelsOpenByButtonsAndCloseByEscapeUntilEscapeOnHomeQuits()
	{
		Start("cars");
		Run("wait 9");
		Assert.Contains("levelsBackButton: Back", Run("click playButton", "wait 1", "screen"));
		Assert.Contains("playButton: Play", Run("click levelsBackButton", "wait 1", "screen"));
		Assert.Contains("muteToggleBox", Run("click optionsButton", "wait 1", "screen"));
		// Escape closes options and returns home.
		string home = Run("key Escape", "wait 1", "screen");
		Assert.Contains("playButton: Play", home);
		Assert.DoesNotContain("muteToggleBox", home);
		Assert.Contains("garageBackButton", Run("click playButton", "wait 1", "click garageButton", "wait 1", "screen"));
		// Escape steps back one panel at a time: garage to levels, then levels to home. Only
		// Escape on home quits.
		Assert.Contains("levelsBackButton", Run("key Escape", "wait 1", "screen"));
		Assert.DoesNotContain("Quit", Run("key Escape", "wait 1"));
		Assert.Contains("Quit", Run("key Escape"));
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void J3TopBarShowsMoneyAndTurbosAndOpensTheGarageOnTheTurbo()
	{
		Start("cars", "f Money 2500000", "i item-0 4");
		string home = Run("wait 9", "screen");
		// 2500000 is shown as "2.50 M".
		Assert.Contains("moneyText: 2.50 M", home);
		Assert.Contains("buyItemButton: 4/10", home);
		// The top bar's turbo button opens the garage on the Turbo item.
		string garage = Run("click buyItemButton", "wait 1", "screen");
		Assert.Contains("vehicleNameText: Turbo", garage);
		Assert.Contains("turboItemButton: 4/10", garage);

		Start("cars", "i item-0 10");
		Run("wait 9");
		string full = Run("click buyItemButton", "wait 1", "screen");
		// With turbos already full at 10, the click errors and the home screen stays.
		Assert.Contains("Sound: ClickError", full);
		Assert.Contains("playButton: Play", full);
	}

	[Fact]
	public void J9MoreGamesOpensItsLink()
	{
		Start("cars");
		Run("wait 9");
		Assert.Contains("OpenURL: https://", Run("click moreGamesButton"));
	}

	[Fact]
	public void J9MoreGamesOpensTheIosLinkOnIosAndTheAndroidOneElsewhere()
	{
		Start("cars");
		Run("wait 9");
		Assert.Contains("OpenURL: https://moregames.example/android", Run("click moreGamesButton"));
		// Switching the platform to iPhone makes the same button open the iOS link.
		EngineHost.Platform = RuntimePlatform.IPhonePlayer;
		Assert.Contains("OpenURL: https://moregames.example/ios", Run("click moreGamesButton"));
	}

	[Fact]
	public void J19MenuMusicPlaysAndMuteSilencesEverySound()
	{
		Start("cars");
		Assert.Contains("Sound: MenuMusic", Run("wait 9"));
		Start("cars", "i Mute 1");
		// With Mute saved as 1, no sound line is printed through splash, options and back.
		Assert.DoesNotContain("Sound:", Run("wait 9", "click optionsButton", "wait 1", "key Escape", "wait 1"));
	}
}

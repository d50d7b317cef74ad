/*
 * Drives the running example game through its command loop to check the menu jobs: level tiles and
 * their saved progress, the garage shop, options, the rate prompt, promos and quality. Each test
 * seeds saved prefs through Start, waits out the splash, then clicks named buttons and reads the
 * printed screen or sound lines that Run returns. Some tests swap panel fields by reflection after
 * the splash but before the panel opens, so the panel builds with the changed values. The prefs
 * file persists between Start calls in one test unless new pref lines are given, which is how
 * restarts are checked.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class MenuJobsTests : GameTest
{
	[Fact]
	public void J4TilesShowProgressAndOnlyAnUnlockedTileLoadsItsRace()
	{
		// Levels 1 and 2 are unlocked and several best results are stored; BestTime-1 is in
		// milliseconds, so 65432 is shown as 01:05.432.
		Start("cars", "i Locked-1 0", "i Locked-2 0", "i LastUnlocked 2", "i BestTime-1 65432", "i BestPosition-0-1 1", "i BestPosition-1-1 2", "i BestPosition+-1 1");
		// "wait 9" gets past the splash to the home screen, which still shows no play button at 7
		// seconds.
		string page = Run("wait 9", "click playButton", "wait 1", "screen");
		Assert.Contains("gamePlusCompletion: [state 3]", page);
		Assert.Contains("bestTimeText: 01:05.432", page);
		Assert.Contains("completion1: [state 2]\ncompletion2: [state 2]\ncompletion3: [state 1]", page);
		// The first page holds only unlocked levels, so no lock icon is printed until the next
		// page is shown.
		Assert.DoesNotContain("lockedIcon", page);
		Assert.Contains("lockedIcon: Locked", Run("click levelsNextButton", "screen"));
		// levelTile#2 on the second page is locked, so clicking it only plays the error sound and
		// loads nothing.
		Assert.Contains("Sound: ClickError", Run("click levelTile#2"));
		// Back on the first page, the same tile index is unlocked level 2 and starts loading.
		Assert.Contains("loadingText: Loading...", Run("click levelsPreviousButton", "click levelTile#2", "screen"));
		Run("wait 2");
		// After the load wait, both the scene manager's track index and the loaded scene are 2.
		Assert.Equal(2, Singleton<CESceneManager>.Instance.GetTrackIdx());
		Assert.Equal(2, Application.loadedLevel);
	}

	[Fact]
	public void J4AnUnlockedTileShowsItsBestTimeAfterShowingALockedLevel()
	{
		Start("cars");
		Run("wait 9", "click playButton", "wait 1", "click levelsNextButton");
		// With fresh prefs, level 1 has no best time and shows "-". Returning from a page with a
		// locked level must refill that text rather than keep the locked tile's state.
		Assert.Contains("levelNumberText: 1\nbestTimeText: -", Run("click levelsPreviousButton", "screen"));
	}

	[Fact]
	public void J4ANegativeTileCountShowsEveryLevelOnOnePage()
	{
		Start("cars", "i LastUnlocked 2");
		Run("wait 9");
		// A displayed count of -1 is set before the panel opens. The page then lists levels 1
		// through 4 together and stops before 5.
		SetField(LevelSelectionPanel(), "m_levelButtonsSettings", new CELevelSelectionPanel.LevelButtonsSettings { numberPerRow = 2, m_displayedButtonsCnt = -1 });
		string page = Run("click playButton", "wait 1", "screen");
		Assert.Contains("levelNumberText: 1\n", page);
		Assert.Contains("levelNumberText: 4\n", page);
		Assert.DoesNotContain("levelNumberText: 5", page);
	}

	[Fact]
	public void J4APageWithoutItsWorldBackgroundKeepsTheOneShown()
	{
		Start("cars");
		Run("wait 9");
		// A bare MeshRenderer stands as the world background, so the material the panel assigns
		// can be read back.
		MeshRenderer background = new GameObject("worldBackground").AddComponent<MeshRenderer>();
		CELevelSelectionPanel panel = LevelSelectionPanel();
		SetField(panel, "m_worldBackgroundButton", background.gameObject.AddComponent<UIButton>());
		// Only one background name is given, so the second page has no entry for its world.
		SetField(panel, "m_worldBackgroundsMaterialNames", new[] { "Worlds/World1Background" });
		Run("click playButton", "wait 1");
		Material first = background.sharedMaterial;
		Assert.NotNull(first);
		string page = Run("click levelsNextButton", "screen");
		Assert.DoesNotContain("Error", page);
		// Level 3 shows that the page really turned; the material kept from the first page is
		// checked next.
		Assert.Contains("levelNumberText: 3", page);
		Assert.Same(first, background.sharedMaterial);
	}

	/// <summary>
	/// Scans the live objects for the first one carrying the level selection panel, or returns null
	/// if none exists yet. It is called after the splash, once the menu is built.
	/// </summary>
	static CELevelSelectionPanel LevelSelectionPanel()
	{
		foreach (GameObject go in EngineHost.LiveObjects)
			if (go.GetComponent<CELevelSelectionPanel>() != null)
				return go.GetComponent<CELevelSelectionPanel>();
		return null;
	}

	[Fact]
	public void J5GarageBuysInOrderWithMoneySelectsAndRefillsTurbos()
	{
		// 30000 money and 5 turbos. Turbo counts are shown out of 10.
		Start("cars", "f Money 30000", "i item-0 5");
		Run("wait 9", "click playButton", "wait 1", "click garageButton", "wait 1");
		// Two steps forward reach a vehicle that can't be bought yet, because the one before it is
		// unbought, so buying it errors.
		Assert.Contains("Sound: ClickError", Run("click nextButton", "click nextButton", "click buyButton"));
		string coupe = Run("click previousButton", "screen");
		Assert.Contains("priceText: 20000 $", coupe);
		// Buying the coupe takes 30000 - 20000 = 10000.
		Assert.Contains("Sound: Purchase", Run("click buyButton"));
		Assert.Contains("moneyText: 10000", Run("screen"));
		Assert.True(CEOptionsManager.IsVehicleAvailable(1));
		// The select button on vehicle 0 makes it the selected vehicle.
		Run("click previousButton", "click selectButton");
		Assert.Equal(0, CEOptionsManager.GetSelectedVehicle());
		// One more step back reaches the turbo item; buying one takes 5 to 6 and costs 500,
		// leaving 9500.
		Assert.Contains("turboItemButton: 6/10", Run("click previousButton", "click buyButton", "screen"));
		Assert.Equal(9500f, CEGameManager.GetMoney());
		// Watching ads refills the turbos to the maximum of 10.
		Run("click watchAdsButton");
		Assert.Equal(10, CEGameManager.GetTurboCnt());
	}

	[Fact]
	public void J5MovingFromOneItemToAnotherShowsOnlyTheNewItemsCount()
	{
		Start("cars", "i item-1 2");
		Run("wait 9");
		CEGameManager gameManager = Singleton<CEGameManager>.Instance;
		// Adds a second purchasable item with a max of 3, and gives level 1 a price for each item.
		gameManager.m_itemsInfo = new[] { gameManager.m_itemsInfo[0], new CEGameManager.PurchasableItemInfo { name = "Shield", maxItems = 3 } };
		gameManager.GetLevelInfo(1).itemsPrices = new[] { 500f, 800f };
		GameObject turbo = GameObject.Find("turboItemButton");
		UIButton shield = new GameObject("shieldItemButton").AddComponent<UIButton>();
		// Parented beside the turbo button so the screen dump prints it.
		shield.transform.parent = turbo.transform.parent;
		SetField(CEGaragePanel.Instance, "m_itemsButton", new[] { turbo.GetComponent<UIButton>(), shield });
		Run("click playButton", "wait 1", "click garageButton", "wait 1");
		// item-0 was never saved, so the turbo count reads as its maximum, 10/10.
		Assert.Contains("turboItemButton: 10/10", Run("click previousButton", "screen"));
		string item = Run("click previousButton", "screen");
		// The shield count comes from the saved item-1 of 2. The turbo button must no longer be
		// printed once the shield is shown.
		Assert.Contains("shieldItemButton: 2/3", item);
		Assert.DoesNotContain("turboItemButton", item);
	}

	[Fact]
	public void J6OptionsAreSavedAndShownAgainAfterARestart()
	{
		Start("cars");
		// On first run the input type toggle shows state 2.
		Assert.Contains("inputTypeToggleBox: [state 2]", Run("wait 9", "click optionsButton", "wait 1", "screen"));
		// Each option is clicked once, which changes every saved setting.
		Run("click muteToggleBox", "click vibrationsToggleButton", "click inputTypeToggleBox", "click difficultyButton", "click cameraDistanceToggleBox", "click activateEffectsToggleBox");
		Assert.Equal(0, PlayerPrefs.GetInt("Effects"));
		Run("click activateEffectsToggleBox");
		Assert.Equal(1, PlayerPrefs.GetInt("Effects"));
		// No pref lines are given, so the prefs file written during the first run is reloaded.
		Start("cars");
		string shown = Run("wait 9", "click optionsButton", "wait 1", "screen");
		Assert.Contains("muteToggleBox: [state 1]", shown);
		Assert.Contains("vibrationsToggleButton: [state 1]", shown);
		Assert.Contains("inputTypeToggleBox: [state 3]", shown);
		Assert.Contains("difficultyButton: [state 2]", shown);
		Assert.Contains("cameraDistanceToggleBox: [state 0]", shown);
	}

	[Fact]
	public void J7RatePromptComesAfterThreeDaysAndRateStopsIt()
	{
		Start("cars", "i LastUnlocked 3");
		// The first run only records rateDate and shows no prompt.
		Assert.DoesNotContain("rateButton", Run("wait 12", "screen"));
		Assert.True(PlayerPrefs.HasKey("rateDate"));
		// A rateDate far in the past makes the prompt appear after the splash.
		Start("cars", "i LastUnlocked 3", "s rateDate 01/01/2020");
		Assert.Contains("rateLaterButton", Run("wait 12", "screen"));
		Assert.Contains("playButton", Run("click rateLaterButton", "wait 1", "screen"));
		// "Later" returns home and leaves canRate at 1, so the prompt can come again; rating sets
		// it to 0.
		Assert.Equal(1, PlayerPrefs.GetInt("canRate"));
		Start("cars", "i LastUnlocked 3", "s rateDate 01/01/2020");
		Assert.Contains("OpenURL:", Run("wait 12", "click rateButton"));
		Assert.Equal(0, PlayerPrefs.GetInt("canRate"));
	}

	[Fact]
	public void J8PromoFromResourcesPaysItsMoneyOnce()
	{
		Start("cars");
		Assert.Contains("promoMoneyIcon: +500", Run("wait 9", "screen"));
		// The money is paid after the link opens and the wait.
		Assert.Contains("OpenURL: https://promo.example/game7", Run("click promoButton", "wait 3"));
		Assert.Equal(500f, CEGameManager.GetMoney());
		// A second click adds no money.
		Run("click promoButton", "wait 3");
		Assert.Equal(500f, CEGameManager.GetMoney());
	}

	[Fact]
	public void J8PromoFromTheServerMirror()
	{
		// A server mirror folder under the data folder, which the promo manager reads instead of
		// the bundled promo.
		string server = Path.Combine(m_dataFolder, "promo-server", "autopromo");
		Directory.CreateDirectory(server);
		File.WriteAllText(Path.Combine(server, CEAutoPromoManager.C_XML_NAME), "<promos><game id=\"9\" name=\"Nine\"><Source os=\"Android\" market=\"0\"" +
			" picture=\"game9.png\" x=\"64\" y=\"32\" link=\"https://promo.example/game9\" money=\"750\"/></game></promos>");
		// Writes the picture file named by the XML's picture attribute so the promo can show it.
		File.WriteAllBytes(Path.Combine(server, "game9.png"), new byte[] { 137, 80, 78, 71 });
		Start("cars");
		Assert.Contains("promoMoneyIcon: +750", Run("wait 9", "screen"));
		Assert.Contains("OpenURL: https://promo.example/game9", Run("click promoButton", "wait 3"));
		Assert.Equal(750f, CEGameManager.GetMoney());
	}

	[Fact]
	public void J20SavedQualityIsAppliedAtStart()
	{
		// Saved Quality 0 applies quality level 0 at start.
		Start("cars", "i Quality 0");
		Run("wait 1");
		Assert.Equal(0, QualitySettings.GetQualityLevel());
		Start("cars", "i Quality 2");
		Run("wait 1");
		// Saved Quality 2 selects the level named "Fantastic", and the vehicle material then uses
		// the Diffuse shader.
		Assert.Equal(System.Array.IndexOf(QualitySettings.names, "Fantastic"), QualitySettings.GetQualityLevel());
		Assert.Equal("Diffuse", Resources.Load<Material>("Materials/Vehicle").shader.name);
	}
}

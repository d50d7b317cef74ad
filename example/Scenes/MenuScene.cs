// Scene 1: the menu (panel manager, Home, Levels, Options, Garage, Loading, the top bar) and its prefabs.
using System.IO;
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class MenuScene
	{
		public const string C_RATE_POPUP = "CarEngine/Prefabs/GUI/RatePopup";
		public const string C_PROMO_PATH = "Promo/";

		/// <summary>What the menu loads from Resources: the promotion the game ships (its XML and picture), the garage previews and the rate popup.</summary>
		public static void Register()
		{
			Resources.Register(C_PROMO_PATH + CEAutoPromoManager.C_XML_NAME.Split('.')[0], new TextAsset(
				"<promos><game id=\"7\" name=\"Promo Game\"><Source os=\"Android\" market=\"0\" picture=\"promo7.png\" x=\"256\" y=\"128\"" +
				" link=\"https://promo.example/game7\" money=\"500\"/></game></promos>"));
			Resources.Register(C_PROMO_PATH + "promo7", new Texture2D(256, 128) { name = "promo7" });
			for (int i = 1; i <= 3; i++)
			{
				int n = i;
				Resources.Register("Cars Preview/Preview" + n, EngineHost.NewPrefab(() => {
					GameObject preview = new GameObject("Preview" + n);
					preview.AddComponent<MeshRenderer>();
					preview.AddComponent<CEMaterialLoader>();
					return preview;
				}));
			}
			Resources.Register(C_RATE_POPUP, EngineHost.NewPrefab(() => {
				GameObject popup = new GameObject("RatePopup");
				popup.AddComponent<UIPanel>().index = (int)CEMenuManager.Panels.RATE_GAME;
				Text("rateText", popup, "Do you like the game? Rate it!");
				popup.AddComponent<CEGameRatingManager>().With(
					"m_rateButton", Button("rateButton", popup, "Rate"),
					"m_rateLaterButton", Button("rateLaterButton", popup, "Later"),
					"m_noRateButton", Button("noRateButton", popup, "Never"));
				return popup;
			}));
		}

		public static void Build()
		{
			// Panels shown by SetActive(true) start inactive; the garage is active from the start, as the
			// turbo count reaches CEGaragePanel.Instance before showing it.
			GameObject menu = Obj("Menu");
			UIPanelManager panels = menu.AddComponent<UIPanelManager>();
			GameObject loader = Obj("VehicleLoader", menu);
			switch (Game.Variant)
			{
				case "formula": FormulaPrefabs.AddLoader(loader); break;
				case "motos": MotoPrefabs.AddLoader(loader); break;
				case "boats": BoatPrefabs.AddLoader(loader); break;
				default: VehiclePrefabs.AddLoader(loader); break;
			}
			// The backdrop takes its material for the saved quality.
			GameObject backdrop = Obj("Backdrop", menu);
			backdrop.AddComponent<MeshRenderer>();
			backdrop.AddComponent<CEMaterialLoader>().With("m_useQualityManager", true, "m_qualityManagerShaderToLoad", 0);

			GameObject home = Panel("HomePanel", menu, CEMenuManager.Panels.HOME);
			home.AddComponent<CEHomePanel>().With(
				"m_playButton", Button("playButton", home, "Play"),
				"m_moreGamesButton", Button("moreGamesButton", home, "More games"),
				"m_optionsButton", Button("optionsButton", home, "Options"));
			// The promotion: from the promo server when its mirror folder exists, else from Resources.
			UIButton promo = Button("promoButton", home);
			UIButton promoMoney = Button("promoMoneyIcon", home, "+$");
			promo.Hide(true);
			promoMoney.Hide(true);
			home.AddComponent<CEAutoPromoManager>().With("m_loadFromInternet", Directory.Exists(EngineHost.WwwMirror),
				"m_texturesPath", C_PROMO_PATH, "m_autopromoButton", promo, "m_moneyIcon", promoMoney);
			home.AddComponent<CEAutopromoCarousel>();

			GameObject levels = Panel("LevelsPanel", menu, CEMenuManager.Panels.LEVEL_SELECTION);
			levels.AddComponent<CELevelSelectionPanel>().With(
				"m_backButton", Button("levelsBackButton", levels, "Back"),
				"m_garageButton", Button("garageButton", levels, "Garage"),
				"m_previousButton", Toggle("levelsPreviousButton", levels, 2),
				"m_nextButton", Toggle("levelsNextButton", levels, 2),
				"m_levelButton", EngineHost.NewPrefab(LevelButton),
				"m_levelButtonsSettings", New<CELevelSelectionPanel.LevelButtonsSettings>("numberPerRow", 2, "m_displayedButtonsCnt", 2),
				"m_worldBackgroundsMaterialNames", new string[0]);

			GameObject options = Panel("OptionsPanel", menu, CEMenuManager.Panels.OPTIONS);
			options.AddComponent<CEOptionsPanel>().With(
				"m_inputTypeToggleBox", Toggle("inputTypeToggleBox", options, 6),
				"m_useActivateEffectsOption", true,
				"m_activateEffectsToggleBox", Toggle("activateEffectsToggleBox", options, 2),
				"m_useCameraDistance", true,
				"m_cameraDistanceToggleBox", Toggle("cameraDistanceToggleBox", options, 3),
				"m_muteToggleBox", Toggle("muteToggleBox", options, 2),
				"m_vibrationsToggleButton", Toggle("vibrationsToggleButton", options, 2),
				"m_backButton", Button("optionsBackButton", options, "Back"),
				"m_graphicsQualityButton", Toggle("graphicsQualityButton", options, 3),
				"m_difficultyButton", Toggle("difficultyButton", options, 3));

			GameObject topBar = Panel("StaticPanel", menu, CEMenuManager.Panels.STATIC);
			SpriteText money = Text("moneyText", topBar);
			UIButton turbo = Button("buyItemButton", topBar);

			GameObject garage = Panel("GaragePanel", menu, CEMenuManager.Panels.GARAGE);
			garage.AddComponent<CEGaragePanel>().With(
				"m_backButton", Button("garageBackButton", garage, "Back"),
				"m_previousButton", Toggle("previousButton", garage, 2),
				"m_nextButton", Toggle("nextButton", garage, 2),
				"m_selectedToggleButton", Toggle("selectedToggleButton", garage, 2),
				"m_selectButton", Button("selectButton", garage, "Select"),
				"m_selectedText", Text("selectedText", garage, "Selected"),
				"m_vehicleNameText", Text("vehicleNameText", garage),
				"m_priceText", Text("priceText", garage),
				"m_moneySymbolButton", Button("moneySymbolButton", garage, "$"),
				"m_charactericBars", new[] { Add<UIProgressBar>("speedBar", garage), Add<UIProgressBar>("accelerationBar", garage) },
				"m_itemsButton", new[] { Button("turboItemButton", garage) },
				"m_buyButton", Button("buyButton", garage, "Buy"),
				"m_buySoundIdx", 2,
				"m_garageCamera", Add<Camera>("GarageCamera", garage),
				"m_watchAdsButton", Button("watchAdsButton", garage, "Watch an ad"));

			GameObject loading = Panel("LoadingPanel", menu, CEMenuManager.Panels.LOADING);
			Text("loadingText", loading, "Loading...");
			GameObject wheel = Button("loadingWheel", loading).gameObject;
			// On the screen whenever the menu activates it; no one brings it in.
			loading.GetComponent<UIPanel>().BringIn();

			menu.AddComponent<CEMenuManager>().With(
				"m_panelManager", panels,
				"m_homePanel", home.GetComponent<UIPanel>(),
				"m_levelSelectionPanel", levels.GetComponent<UIPanel>(),
				"m_optionsPanel", options.GetComponent<UIPanel>(),
				"m_garagePanel", garage.GetComponent<UIPanel>(),
				"m_loadingPanel", loading.GetComponent<UIPanel>(),
				"m_moneyText", money,
				"m_buyItemButton", turbo,
				"m_loadingWheel", wheel.AddComponent<CERotatingButton>(),
				"m_ratePopupPanelResourceName", C_RATE_POPUP);
			levels.SetActive(false);
			options.SetActive(false);
			loading.SetActive(false);
			menu.SetActive(true);
			// The top bar is on the screen from the start; no one brings it in.
			topBar.GetComponent<UIPanel>().BringIn();
		}

		static GameObject Panel(string name, GameObject parent, CEMenuManager.Panels index)
		{
			UIPanel panel = Add<UIPanel>(name, parent);
			panel.index = (int)index;
			return panel.gameObject;
		}

		/// <summary>A level tile: background toggle (0 locked, 1 completed, 2 open), lock and completion marks, texts.</summary>
		static GameObject LevelButton()
		{
			GameObject tile = new GameObject("LevelButton");
			tile.AddComponent<CELevelButton>().With(
				"m_background", Toggle("levelTile", tile, 3),
				"m_lockedIcon", Button("lockedIcon", tile, "Locked"),
				"m_completedIcon", Button("completedIcon", tile, "Completed"),
				"m_levelNumberText", Text("levelNumberText", tile),
				"m_bestTimeText", Text("bestTimeText", tile),
				"m_completionLevels", new[] { Toggle("completion1", tile, 4), Toggle("completion2", tile, 4), Toggle("completion3", tile, 4) },
				"m_gamePlusCompletion", Toggle("gamePlusCompletion", tile, 4));
			return tile;
		}
	}
}

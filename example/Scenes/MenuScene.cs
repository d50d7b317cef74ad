// Scene 1: the menu (panel manager, Home, Levels, Options, Garage, Loading, the top bar) and its prefabs.
using System.IO;
using UnityEngine;
using static Example.Fields;

namespace Example
{
	/// <summary>
	/// Register must run before Build. It puts the menu's Resources entries in place, and Build
	/// then creates the whole menu hierarchy under one root and hands its panels, texts and buttons
	/// to CEMenuManager.
	/// </summary>
	public static class MenuScene
	{
		/// <summary>
		/// Register uses this as the popup's Resources key, and Build passes it to CEMenuManager as
		/// m_ratePopupPanelResourceName, so the two always match.
		/// </summary>
		public const string C_RATE_POPUP = "CarEngine/Prefabs/GUI/RatePopup";
		/// <summary>
		/// This prefix goes in front of the promo XML and picture keys in Register, and Build
		/// passes it to CEAutoPromoManager as m_texturesPath.
		/// </summary>
		public const string C_PROMO_PATH = "Promo/";

		/// <summary>What the menu loads from Resources: the promotion the game ships (its XML and picture), the garage previews and the rate popup.</summary>
		public static void Register()
		{
			// The key drops everything from the first dot in C_XML_NAME on, so a name such as
			// "promos.xml" is registered as "Promo/promos". A name without a dot is kept whole.
			Resources.Register(C_PROMO_PATH + CEAutoPromoManager.C_XML_NAME.Split('.')[0], new TextAsset(
				"<promos><game id=\"7\" name=\"Promo Game\"><Source os=\"Android\" market=\"0\" picture=\"promo7.png\" x=\"256\" y=\"128\"" +
				" link=\"https://promo.example/game7\" money=\"500\"/></game></promos>"));
			// The picture is registered without its extension, matching the XML's picture
			// "promo7.png". Its 256 by 128 size matches the XML's x and y.
			Resources.Register(C_PROMO_PATH + "promo7", new Texture2D(256, 128) { name = "promo7" });
			// The backdrop's picture, in its material for each quality.
			Texture2D backdrop = new Texture2D(1024, 512) { name = "Backdrop" };
			// One material is made for each quality folder, all named Track and sharing one
			// texture. The backdrop, whose loader uses the quality manager, finds a material
			// whichever quality it asks for.
			foreach (string quality in new[] { "Low", "Medium", "High" })
				Resources.Register("Materials/" + quality + "/Track", new Material(Shader.Find("Diffuse")) { name = "Track", mainTexture = backdrop });
			for (int i = 1; i <= 3; i++)
			{
				// n is copied so each lambda captures its own value. Capturing i instead would
				// give all three previews the loop's final value, 4.
				int n = i;
				// This registers Preview1 to Preview3, each a renderer with a material loader.
				Resources.Register("Cars Preview/Preview" + n, EngineHost.NewPrefab(() => {
					GameObject preview = new GameObject("Preview" + n);
					preview.AddComponent<MeshRenderer>();
					preview.AddComponent<CEMaterialLoader>();
					return preview;
				}));
			}
			Resources.Register(C_RATE_POPUP, EngineHost.NewPrefab(() => {
				GameObject popup = new GameObject("RatePopup");
				// The panel's index is CEMenuManager.Panels.RATE_GAME, the same cast that Panel
				// applies to the menu's other panels.
				popup.AddComponent<UIPanel>().index = (int)CEMenuManager.Panels.RATE_GAME;
				Text("rateText", popup, "Do you like the game? Rate it!");
				popup.AddComponent<CEGameRatingManager>().With(
					"m_rateButton", Button("rateButton", popup, "Rate"),
					"m_rateLaterButton", Button("rateLaterButton", popup, "Later"),
					"m_noRateButton", Button("noRateButton", popup, "Never"));
				return popup;
			}));
		}

		/// <summary>
		/// Everything is parented under "Menu". CEMenuManager is added only after every panel
		/// exists, and the panel activation at the end runs last.
		/// </summary>
		public static void Build()
		{
			// Panels shown by SetActive(true) start inactive; the garage is active from the start, as the
			// turbo count reaches CEGaragePanel.Instance before showing it.
			GameObject menu = Obj("Menu");
			UIPanelManager panels = menu.AddComponent<UIPanelManager>();
			GameObject loader = Obj("VehicleLoader", menu);
			// Any variant other than the three names, null included, falls through to the car
			// loader.
			switch (Game.Variant)
			{
				case "formula": FormulaPrefabs.AddLoader(loader); break;
				case "motos": MotoPrefabs.AddLoader(loader); break;
				case "boats": BoatPrefabs.AddLoader(loader); break;
				default: VehiclePrefabs.AddLoader(loader); break;
			}
			GameObject uiCamera = Obj("UICamera", menu);
			uiCamera.transform.position = new Vector3(0f, 0f, -10f);
			Camera guiCamera = uiCamera.AddComponent<Camera>().With("orthographic", true);
			// The backdrop takes its material for the saved quality, covers the screen behind the panels and fades in.
			GameObject backdrop = Obj("Backdrop", menu);
			backdrop.AddComponent<MeshRenderer>();
			backdrop.AddComponent<MeshFilter>().sharedMesh = Quad();
			// The backdrop is a quad drawn with its material loader's quality-chosen material and
			// sized by CEMeshGui to the whole viewport (XY fit) through the UI camera.
			backdrop.AddComponent<CEMaterialLoader>().With("m_useQualityManager", true, "m_qualityManagerShaderToLoad", 0);
			backdrop.AddComponent<CEMeshGui>().With("m_guiCamera", guiCamera, "m_v2TextureScreenPercent", Vector2.one,
				"m_viewportPosition", new Vector3(0.5f, 0.5f, 10f), "m_eSizeFit", AxisSizeFit.XY);
			backdrop.AddComponent<CEFade>().Set("m_startingAlpha", 0f);

			GameObject home = Panel("HomePanel", menu, CEMenuManager.Panels.HOME);
			UIButton play = Button("playButton", home, "Play");
			play.gameObject.AddComponent<CEShakingButton>().m_maxScale = new Vector2(1.2f, 1.2f);
			home.AddComponent<CEHomePanel>().With(
				"m_playButton", play,
				"m_moreGamesButton", Button("moreGamesButton", home, "More games"),
				"m_optionsButton", Button("optionsButton", home, "Options"));
			// The promotion: from the promo server when its mirror folder exists, else from Resources.
			UIButton promo = Button("promoButton", home);
			UIButton promoMoney = Button("promoMoneyIcon", home, "+$");
			// Both promo controls start hidden. CEAutoPromoManager receives them as its button and
			// money icon.
			promo.Hide(true);
			promoMoney.Hide(true);
			promoMoney.gameObject.AddComponent<CEButtonFade>().m_button = promoMoney;
			// Directory.Exists gives false for a missing folder, so m_loadFromInternet is set only
			// when the mirror folder is there.
			home.AddComponent<CEAutoPromoManager>().With("m_loadFromInternet", Directory.Exists(EngineHost.WwwMirror),
				"m_texturesPath", C_PROMO_PATH, "m_autopromoButton", promo, "m_moneyIcon", promoMoney);
			home.AddComponent<CEAutopromoCarousel>();

			GameObject levels = Panel("LevelsPanel", menu, CEMenuManager.Panels.LEVEL_SELECTION);
			// Tiles come from the LevelButton prefab, two per row and two shown at a time. The
			// world background names are an empty array, not null.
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

			// The top bar carries the STATIC index and holds the money text and the buy-item
			// button that CEMenuManager receives.
			GameObject topBar = Panel("StaticPanel", menu, CEMenuManager.Panels.STATIC);
			SpriteText money = Text("moneyText", topBar);
			UIButton turbo = Button("buyItemButton", topBar);

			GameObject garage = Panel("GaragePanel", menu, CEMenuManager.Panels.GARAGE);
			// The turbo item shows its part of the items' picture, once its UVs are set.
			UIButton turboItem = Button("turboItemButton", garage);
			// The turbo item's renderer starts disabled. Its quad mesh and UV changer are in place
			// for when it is turned on.
			turboItem.gameObject.AddComponent<MeshRenderer>().enabled = false;
			turboItem.gameObject.AddComponent<MeshFilter>().sharedMesh = Quad();
			// In UV space this rectangle is the left half of the picture, x from 0 to 0.5 over its
			// full height.
			turboItem.gameObject.AddComponent<CEButtonUvChanger>().m_buttonPartToDisplay = new Rect(0f, 0f, 0.5f, 1f);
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
				"m_itemsButton", new[] { turboItem },
				"m_buyButton", Button("buyButton", garage, "Buy"),
				"m_buySoundIdx", 2,
				"m_garageCamera", Add<Camera>("GarageCamera", garage),
				"m_watchAdsButton", Button("watchAdsButton", garage, "Watch an ad"));

			GameObject loading = Panel("LoadingPanel", menu, CEMenuManager.Panels.LOADING);
			// Kept at its depth as the menu slides it onto the screen, over a background that covers the screen.
			loading.AddComponent<CustomConstraintPlane>().Z = true;
			UIButton loadingBackground = Button("loadingBackground", loading);
			loadingBackground.gameObject.AddComponent<MeshRenderer>();
			loadingBackground.gameObject.AddComponent<CEMeshGui>().With("m_guiCamera", guiCamera, "m_viewportPosition", new Vector3(0.5f, 0.5f, 1f), "m_eSizeFit", AxisSizeFit.XY);
			Text("loadingText", loading, "Loading...");
			// Only the wheel's GameObject is kept here; its CERotatingButton is added in the
			// CEMenuManager call below.
			GameObject wheel = Button("loadingWheel", loading).gameObject;
			// On the screen whenever the menu activates it; no one brings it in.
			loading.GetComponent<UIPanel>().BringIn();

			// CEMenuManager gets the UIPanel of each panel, not the panel objects. The garage
			// panel is passed in like the others even though it stays active.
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
			// Only the levels, options and loading panels are deactivated here. Home, garage and
			// top bar stay active.
			levels.SetActive(false);
			options.SetActive(false);
			loading.SetActive(false);
			menu.SetActive(true);
			// The top bar is on the screen from the start; no one brings it in.
			topBar.GetComponent<UIPanel>().BringIn();
		}

		/// <summary>A 1 by 1 quad facing the camera, as the engine's own.</summary>
		static Mesh Quad()
		{
			// The vertices run bottom-left, bottom-right, top-left, top-right, and each UV is the
			// matching corner of the texture.
			return new Mesh {
				vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
				uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) } };
		}

		/// <summary>
		/// Add creates the named object under parent with a UIPanel, whose index is the enum value
		/// cast to int.
		/// </summary>
		static GameObject Panel(string name, GameObject parent, CEMenuManager.Panels index)
		{
			UIPanel panel = Add<UIPanel>(name, parent);
			panel.index = (int)index;
			return panel.gameObject;
		}

		/// <summary>A level tile: background toggle (0 locked, 1 completed, 2 open), lock and completion marks, texts.</summary>
		static GameObject LevelButton()
		{
			// The tile is made without a parent, since it is the root of the level button prefab.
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

// The race's GUI prefabs at CEGameManager's paths: the result popup, the end game screen and the input choice popup.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class RaceGuiPrefabs
	{
		public const int C_RESULT_PANEL = 11;
		public const int C_END_GAME_PANEL = 12;

		public static void Register()
		{
			Resources.Register("CarEngine/Prefabs/GUI/ResultPopup", EngineHost.NewPrefab(ResultPopup));
			Resources.Register("CarEngine/Prefabs/GUI/EndGameScreen", EngineHost.NewPrefab(EndGameScreen));
			Resources.Register("CarEngine/Prefabs/GUI/InputChoicePopup", EngineHost.NewPrefab(() => {
				GameObject popup = new GameObject("InputChoicePopup");
				Text("inputChoiceText", popup, "Steer by tilting the phone or with buttons?");
				popup.AddComponent<CEInputPopup>().With(
					"m_gyroButton", Button("gyroButton", popup, "Tilt"),
					"m_buttonsButton", Button("buttonsButton", popup, "Buttons"));
				return popup;
			}));
		}

		/// <summary>
		/// Eight result lines (0-1 texts, 2-4 the position tiers, 5-7 money, coins, total), the buttons the race end
		/// shows, hidden until then, and a top bar with the money and the turbo count.
		/// </summary>
		static GameObject ResultPopup()
		{
			GameObject popup = new GameObject("ResultPopup");
			popup.AddComponent<UIPanel>().index = C_RESULT_PANEL;
			CEIResultLine[] lines = new CEIResultLine[8];
			for (int i = 0; i < lines.Length; i++)
			{
				GameObject line = Obj("resultLine" + i, popup);
				GameObject item = Obj("resultItem" + i, line);
				item.AddComponent<CERaceResultItem>().Set("m_texts", new[] { Text("resultText" + i, item), Text("resultValue" + i, item) });
				item.SetActive(false);
				lines[i] = (i >= 2 && i <= 4 ? (CEIResultLine)line.AddComponent<CEResultLinePosition>() : line.AddComponent<CEResultLineText>()).With("m_item", item.GetComponent<CERaceResultItem>());
			}
			GameObject topBar = Obj("resultTopBar", popup);
			topBar.SetActive(false);
			popup.AddComponent<CERaceResultPopup>().With(
				"m_resultLines", lines,
				"m_nextButton", Hidden(Button("nextButton", popup)),
				"m_tryAgainButton", Hidden(Button("retryButton", popup)),
				"m_quitButton", Hidden(Button("quitButton", popup)),
				"m_shopButton", Hidden(Button("shopButton", popup)),
				"m_shopButtonIcon", Hidden(Button("shopIcon", popup)),
				"m_selectLevelsButton", Hidden(Button("levelsButton", popup)),
				"m_selectLevelsLostButton", Hidden(Button("levelsLostButton", popup)),
				"m_successBackgroundButtonIcon", Button("successBackground", popup, "WELL DONE"),
				"m_failureBackgroundButtonIcon", Button("failureBackground", popup, "TOO BAD"),
				"m_levelCompletionAudioSource", Sound("LevelCompletion", popup),
				"m_levelCompletionPitch", new[] { 1.2f, 1.1f, 1f },
				"m_moneyText", Text("resultMoneyText", topBar),
				"m_buyItemButton", Button("resultBuyItemButton", topBar),
				"m_topBar", topBar);
			return popup;
		}

		static GameObject EndGameScreen()
		{
			GameObject screen = new GameObject("EndGameScreen");
			screen.AddComponent<UIPanel>().index = C_END_GAME_PANEL;
			screen.AddComponent<CEEndGameScreen>().With(
				"m_continueButton", Button("endContinueButton", screen, "CONTINUE"),
				"m_moreGamesButton", Button("endMoreGamesButton", screen, "MORE GAMES"),
				"m_endText", Text("endTitleText", screen, "THE END"),
				"m_text", Text("endText", screen, "CONGRATULATIONS! YOU WON EVERY RACE!"));
			return screen;
		}

		static UIButton Hidden(UIButton button)
		{
			button.Hide(true);
			return button;
		}
	}
}

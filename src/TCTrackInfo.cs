/*
 * Runs the end-of-race result popup and the end-of-game screen. OnRaceEnd loads the popup once and
 * starts a coroutine that waits for the slide-in transition. The coroutine then reveals result
 * lines one by one with a pause between them, works out prize money from the finishing position
 * and offers the next-step buttons. The transitionCompleted flag is shared between that coroutine
 * and the transition callback. OnCarsLoaded wires the spawned vehicles into the AI controller, and
 * OnGameEnd shows the final screen and unlocks the last buyable car.
 */
using System.Collections;
using UnityEngine;

public class TCTrackInfo : CEIGameSpecificInfo
{
	/// <summary>
	/// Set by the transition callback; the result coroutine polls it every frame before writing any
	/// line.
	/// </summary>
	private bool transitionCompleted;

	public override void InitializeComponent()
	{
	}

	public override void OnRaceEnd(CETrackManager.ResultsInfo resultsInfo, float delay = 0f)
	{
		// A popup already exists, so a repeated race-end call is ignored.
		if (m_resultPanel != null)
		{
			return;
		}
		transitionCompleted = false;
		m_resultsInfo = resultsInfo;
		// The popup is loaded 20 units to the right.
		m_resultPanel = CETrackManager.LoadResultPopup(Vector3.right * 20f);
		StartCoroutine(DisplayResultPanel(delay));
	}

	private IEnumerator DisplayResultPanel(float delay)
	{
		UIPanelManager panelManager = UIPanelManager.instance;
		panelManager.MakeChild(m_resultPanel.gameObject);
		// Waits one frame after parenting before the configurable delay starts.
		yield return null;
		yield return new WaitForSeconds(delay);
		m_resultPanel.ClearBeforeDisplay(false);
		UIPanel panel = m_resultPanel.GetComponent<UIPanel>();
		// The temporary delegate sets transitionCompleted when the bring-in transition ends.
		panel.AddTempTransitionDelegate(DisplayTransitionCompleted);
		UIPanelManager.instance.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
		// Positions 1 to 3 count as success; 4th or worse fails.
		bool success = m_resultsInfo.carPosition < 4;
		m_resultPanel.Display(success);
		while (!transitionCompleted)
		{
			yield return null;
		}
		// Runs only once the popup transition has finished.
		Singleton<CETrackManager>.Instance.OnRaceNotVisible();
		if (success)
		{
			m_resultPanel.InitResultLine(0, new CEResultLineText.InitParams("Success", string.Empty));
		}
		else
		{
			m_resultPanel.InitResultLine(0, new CEResultLineText.InitParams("Failed", string.Empty));
		}
		yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		if (success)
		{
			// The position is shown in the success color, then reset to white, e.g. "YOU ARE 2/6
			// !" once the tags are rendered.
			m_resultPanel.InitResultLine(1, new CEResultLineText.InitParams("YOU ARE [#77E036]" + m_resultsInfo.carPosition + "/" + m_resultsInfo.carsTotalNumber + "[#FFFFFF] !", string.Empty));
		}
		else
		{
			m_resultPanel.InitResultLine(1, new CEResultLineText.InitParams("YOU ARE [#E50309]" + m_resultsInfo.carPosition + "/" + m_resultsInfo.carsTotalNumber + "[#FFFFFF] !", string.Empty));
		}
		yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		CEGameManager.LevelInfo currentLevelInfo = null;
		if (!CEGameManager.IsInGamePlusMode())
		{
			currentLevelInfo = Singleton<CEGameManager>.Instance.GetCurrentLevelInfo();
		}
		else
		{
			currentLevelInfo = Singleton<CEGameManager>.Instance.GetCurrentLevelInfoPlus();
		}
		float[] moneyPerPosition = new float[]
		{
			currentLevelInfo.awardLevel1,
			currentLevelInfo.awardLevel2,
			currentLevelInfo.awardLevel3
		};
		// Tiers are cumulative: 3rd place clears objective 1, 2nd clears 1 and 2, and 1st clears
		// all three.
		bool objective1Done = m_resultsInfo.carPosition < 4;
		bool objective2Done = m_resultsInfo.carPosition < 3;
		bool objective3Done = m_resultsInfo.carPosition < 2;
		m_resultPanel.InitResultLine(2, new CEResultLinePosition.InitParams(objective1Done, moneyPerPosition[0]));
		if (objective1Done)
		{
			// Each cleared tier plays a sound and waits; uncleared tiers show with no pause.
			m_resultPanel.PlayLevelCompletionSound(3);
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		}
		m_resultPanel.InitResultLine(3, new CEResultLinePosition.InitParams(objective2Done, moneyPerPosition[1]));
		if (objective2Done)
		{
			m_resultPanel.PlayLevelCompletionSound(2);
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		}
		m_resultPanel.InitResultLine(4, new CEResultLinePosition.InitParams(objective3Done, moneyPerPosition[2]));
		if (objective3Done)
		{
			m_resultPanel.PlayLevelCompletionSound(1);
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		}
		// ADDING sums every cleared tier's award, so 1st place shows awardLevel1 + awardLevel2 +
		// awardLevel3; this branch only displays the sum and the collectible count.
		if (Singleton<CEGameManager>.Instance.m_awardGainType == CEGameManager.AwardGainType.ADDING)
		{
			float objectiveMoney = 0f;
			if (objective1Done)
			{
				objectiveMoney += moneyPerPosition[0];
			}
			if (objective2Done)
			{
				objectiveMoney += moneyPerPosition[1];
			}
			if (objective3Done)
			{
				objectiveMoney += moneyPerPosition[2];
			}
			m_resultPanel.InitResultLine(5, "+" + objectiveMoney + " $  +" + Singleton<CETrackManager>.Instance.GetCollectedCollectibles() + "$");
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		}
		else
		{
			// Otherwise only the best cleared tier pays, scaled by the difficulty money
			// coefficient; 2nd place with awardLevel2 of 200 and a coefficient of 1.5 gives 300.
			float objectiveMoney = 0f;
			if (objective3Done)
			{
				objectiveMoney = moneyPerPosition[2];
			}
			else if (objective2Done)
			{
				objectiveMoney = moneyPerPosition[1];
			}
			else if (objective1Done)
			{
				objectiveMoney = moneyPerPosition[0];
			}
			objectiveMoney *= Singleton<CEOptionsManager>.Instance.GetMoneyCoefCurrentDifficulty();
			m_resultPanel.InitResultLine(5, new CEResultLineText.InitParams("+" + objectiveMoney, string.Empty));
			if (objectiveMoney != 0)
			{
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.OBJECTIVE_MONEY);
			}
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
			float coinValue = 0f;
			if (!CEGameManager.IsInGamePlusMode())
			{
				coinValue = Singleton<CEGameManager>.Instance.GetCurrentLevelInfo().collectibleValue;
			}
			else
			{
				coinValue = Singleton<CEGameManager>.Instance.GetCurrentLevelInfoPlus().collectibleValue;
			}
			if (Singleton<CETrackManager>.Instance.GetCollectedCollectibles() != 0)
			{
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.OBJECTIVE_MONEY);
			}
			m_resultPanel.InitResultLine(6, new CEResultLineText.InitParams("+" + Singleton<CETrackManager>.Instance.GetCollectedCollectibles(), "x" + coinValue));
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
			// Total is objective money plus collectibles times coin value, e.g. 300 + 12 × 5 =
			// 360.
			float totalGain = objectiveMoney + Singleton<CETrackManager>.Instance.GetCollectedCollectibles() * coinValue;
			if (totalGain != 0)
			{
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.MONEY_EARNED);
			}
			m_resultPanel.InitResultLine(7, new CEResultLineText.InitParams("+" + totalGain, string.Empty));
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
			// The total is credited only after its line has been shown, then the top bar is
			// refreshed.
			CEGameManager.AddMoney(totalGain);
			m_resultPanel.RefreshTopBar();
			if (!CEGameManager.IsInGamePlusMode())
			{
				// The event is named after the track index, with the finishing position and the
				// selected vehicle as values.
				Singleton<Analytics>.Instance.SendEvent("RaceEnd-" + Singleton<CESceneManager>.Instance.GetTrackIdx(), m_resultsInfo.carPosition.ToString(), CEOptionsManager.GetSelectedVehicle().ToString(), int.MinValue);
			}
			else
			{
				// Game-plus tracks are offset by the level count, so with 10 levels track 3
				// reports as "RaceEnd-13".
				Singleton<Analytics>.Instance.SendEvent("RaceEnd-" + (Singleton<CEGameManager>.Instance.GetLevelsNumber() + Singleton<CESceneManager>.Instance.GetTrackIdx()), m_resultsInfo.carPosition.ToString(), CEOptionsManager.GetSelectedVehicle().ToString(), int.MinValue);
			}
		}
		// On the last level only CONTINUE appears, and the early exit skips the quit and shop
		// buttons.
		if (success && Singleton<CESceneManager>.Instance.IsLastLevel())
		{
			m_resultPanel.DisplayNextButton("CONTINUE");
			yield break;
		}
		else if (success)
		{
			m_resultPanel.DisplayNextButton("NEXT LEVEL");
			m_resultPanel.DisplayTryAgainButton("RETRY");
			m_resultPanel.DisplayLevelsButtons("LEVELS");
		}
		else
		{
			// On failure the next button is relabelled RETRY.
			m_resultPanel.DisplayNextButton("RETRY");
			m_resultPanel.DisplayLevelsLostButtons("LEVELS");
		}
		m_resultPanel.DisplayQuitButton("QUIT");
		m_resultPanel.DisplayShopButton("CARSHOP");
	}

	private void DisplayTransitionCompleted(UIPanelBase panel, EZTransition transition)
	{
		transitionCompleted = true;
		// The main camera is turned off once the popup transition completes.
		Camera.main.enabled = false;
	}

	/// <summary>
	/// Sets the flag without touching the camera.
	/// </summary>
	private void DisplayEndGameTransitionCompleted(UIPanelBase panel, EZTransition transition)
	{
		transitionCompleted = true;
	}

	public override void OnCarsLoaded()
	{
		CETrackManager trackManager = Singleton<CETrackManager>.Instance;
		// Static list of racing vehicles shared with vehicle behaviours.
		CEIVehicleBehaviour.s_vehiclesInRace = trackManager.m_vehicles;
		// The AI controller receives all vehicles, the player car and the checkpoint distances.
		CEAIVehicleController.Init(trackManager.m_vehicles, trackManager.GetPlayerCar(), Singleton<CECheckpointsContainer>.Instance.m_checkPointDistances);
	}

	public override void OnGameEnd(float delay = 0f)
	{
		// An existing end-game screen means it is already shown.
		if (Singleton<CEEndGameScreen>.Instance != null)
		{
			return;
		}
		CEEndGameScreen endGameScreen = CETrackManager.LoadEndGameScreen(Vector3.right * 20f);
		StartCoroutine(DisplayEndGameScreen(endGameScreen, delay));
	}

	private IEnumerator DisplayEndGameScreen(CEEndGameScreen endGameScreen, float delay)
	{
		UIPanelManager panelManager = UIPanelManager.instance;
		panelManager.MakeChild(endGameScreen.gameObject);
		yield return null;
		yield return new WaitForSeconds(delay);
		UIPanel panel = endGameScreen.GetComponent<UIPanel>();
		transitionCompleted = false;
		// Dismisses the current panel before bringing in the end screen.
		UIPanelManager.instance.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
		UIPanelManager.instance.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
		endGameScreen.Display(CEGameManager.IsInGamePlusMode());
		// Unlocks and selects the last buyable vehicle, at index count − 1.
		CEOptionsManager.SetCarAvailable(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
		CEOptionsManager.SetSelectedVehicle(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
	}
}

/*
 * Drives the post-race result popup and the final end-of-game screen. OnRaceEnd creates the popup
 * once and starts a coroutine that waits for the popup's bring-in transition to finish. It then
 * writes the result lines with timed pauses, computes prize money from the finishing position,
 * credits it and sends an analytics event that includes the difficulty. The transitionCompleted
 * flag links the coroutine to the transition callback. OnCarsLoaded hands the spawned vehicles to
 * the AI controller, and OnGameEnd shows the end screen and unlocks the last buyable car.
 */
using System.Collections;
using UnityEngine;

public class TFTrackInfo : CEIGameSpecificInfo
{
	/// <summary>
	/// Written by the transition callback and polled frame by frame by the result coroutine.
	/// </summary>
	private bool transitionCompleted;

	public override void InitializeComponent()
	{
	}

	public override void OnRaceEnd(CETrackManager.ResultsInfo resultsInfo, float delay = 0f)
	{
		// Returns early when a popup already exists, so a second race-end call does nothing.
		if (m_resultPanel != null)
		{
			return;
		}
		transitionCompleted = false;
		m_resultsInfo = resultsInfo;
		// Placed 20 units along the x axis.
		m_resultPanel = CETrackManager.LoadResultPopup(Vector3.right * 20f);
		StartCoroutine(DisplayResultPanel(delay));
	}

	private IEnumerator DisplayResultPanel(float delay)
	{
		UIPanelManager panelManager = UIPanelManager.instance;
		panelManager.MakeChild(m_resultPanel.gameObject);
		// One frame passes after parenting before the delay begins.
		yield return null;
		yield return new WaitForSeconds(delay);
		m_resultPanel.ClearBeforeDisplay(false);
		UIPanel panel = m_resultPanel.GetComponent<UIPanel>();
		// This delegate sets transitionCompleted when the bring-in ends.
		panel.AddTempTransitionDelegate(DisplayTransitionCompleted);
		UIPanelManager.instance.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
		// Finishing 1st to 3rd is a success; 4th or lower is a failure.
		bool success = m_resultsInfo.carPosition < 4;
		m_resultPanel.Display(success);
		while (!transitionCompleted)
		{
			yield return null;
		}
		// Called only after the popup transition has completed.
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
			// The success-colored position is followed by a white tag, e.g. "YOU ARE 3/8 !" once
			// rendered.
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
		// Cumulative checks: 1st place clears all three objectives, 2nd clears two, and 3rd clears
		// one.
		bool objective1Done = m_resultsInfo.carPosition < 4;
		bool objective2Done = m_resultsInfo.carPosition < 3;
		bool objective3Done = m_resultsInfo.carPosition < 2;
		m_resultPanel.InitResultLine(2, new CEResultLinePosition.InitParams(objective1Done, moneyPerPosition[0]));
		if (objective1Done)
		{
			// Cleared tiers play a completion sound and pause; uncleared tiers appear immediately.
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
		// In ADDING mode every cleared tier's award is summed, e.g. 2nd place shows awardLevel1 +
		// awardLevel2; this branch only shows the figures and the collectible count.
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
			// Otherwise the highest cleared tier alone pays, times the difficulty money
			// coefficient; 3rd place with awardLevel1 of 100 and a coefficient of 2 gives 200.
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
			// Objective money plus collectibles times coin value, e.g. 200 + 10 × 4 = 240.
			float totalGain = objectiveMoney + Singleton<CETrackManager>.Instance.GetCollectedCollectibles() * coinValue;
			if (totalGain != 0)
			{
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.MONEY_EARNED);
			}
			m_resultPanel.InitResultLine(7, new CEResultLineText.InitParams("+" + totalGain, string.Empty));
			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
			// Money is added after its line is shown, then the top bar is refreshed.
			CEGameManager.AddMoney(totalGain);
			m_resultPanel.RefreshTopBar();
			if (!CEGameManager.IsInGamePlusMode())
			{
				// The event carries the finishing position, the selected vehicle and the current
				// difficulty.
				Singleton<Analytics>.Instance.SendEvent("RaceEnd-" + Singleton<CESceneManager>.Instance.GetTrackIdx(), m_resultsInfo.carPosition.ToString(), CEOptionsManager.GetSelectedVehicle().ToString(), CEOptionsManager.GetDifficulty());
			}
			else
			{
				// In game plus the event index is the level count plus the track index, e.g. 10 +
				// 3 gives "RaceEnd-13".
				Singleton<Analytics>.Instance.SendEvent("RaceEnd-" + (Singleton<CEGameManager>.Instance.GetLevelsNumber() + Singleton<CESceneManager>.Instance.GetTrackIdx()), m_resultsInfo.carPosition.ToString(), CEOptionsManager.GetSelectedVehicle().ToString(), CEOptionsManager.GetDifficulty());
			}
		}
		// On the last level only CONTINUE is offered, and the early exit leaves out the quit and
		// shop buttons.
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
			// A failed race reuses the next button as RETRY.
			m_resultPanel.DisplayNextButton("RETRY");
			m_resultPanel.DisplayLevelsLostButtons("LEVELS");
		}
		m_resultPanel.DisplayQuitButton("QUIT");
		m_resultPanel.DisplayShopButton("SHOP");
	}

	private void DisplayTransitionCompleted(UIPanelBase panel, EZTransition transition)
	{
		transitionCompleted = true;
		// Disables the main camera once the popup has fully appeared.
		Camera.main.enabled = false;
	}

	private void DisplayEndGameTransitionCompleted(UIPanelBase panel, EZTransition transition)
	{
		// Only sets the flag; the camera stays on.
		transitionCompleted = true;
	}

	public override void OnCarsLoaded()
	{
		CETrackManager trackManager = Singleton<CETrackManager>.Instance;
		// Shares the race's vehicle array through a static field.
		CEIVehicleBehaviour.s_vehiclesInRace = trackManager.m_vehicles;
		// Initializes AI with all vehicles, the player car and the checkpoint distances.
		CEAIVehicleController.Init(trackManager.m_vehicles, trackManager.GetPlayerCar(), Singleton<CECheckpointsContainer>.Instance.m_checkPointDistances);
	}

	public override void OnGameEnd(float delay = 0f)
	{
		// Skips the call when an end-game screen instance already exists.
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
		// The current panel is dismissed before the end screen is brought in.
		UIPanelManager.instance.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
		UIPanelManager.instance.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);
		endGameScreen.Display(CEGameManager.IsInGamePlusMode());
		// The last buyable vehicle, at index count − 1, is made available and selected.
		CEOptionsManager.SetCarAvailable(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
		CEOptionsManager.SetSelectedVehicle(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
	}
}

/*
 * Drives the end-of-race results panel, the end-game screen and the AI setup for the moto mode.
 * OnRaceEnd creates the result popup once and starts a coroutine that brings it in and waits for
 * its transition callback. The coroutine then fills the lines one after another with pauses:
 * outcome, finishing place, three place objectives and money gained. The transitionCompleted flag
 * is the handshake between that coroutine and DisplayTransitionCompleted. OnGameEnd likewise
 * creates the end-game screen once, shows it after a delay, and unlocks and selects the last
 * buyable vehicle.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// TM game mode specific behaviour : race results and end game screens
/// </summary>
public class TMTrackInfo : CEIGameSpecificInfo
{
	public override void InitializeComponent()
	{
	}

	public override void OnRaceEnd(CETrackManager.ResultsInfo resultsInfo, float delay = 0f)
	{
		// Once a race end has been handled the panel exists, so later calls return early and only
		// one results coroutine runs.
		if (m_resultPanel != null)
			return;

		// Reset before the coroutine starts, so its wait loop holds until this panel's own
		// transition reports completion.
		transitionCompleted = false;
		m_resultsInfo = resultsInfo;
		// Created off to the right, 20 units along x.
		m_resultPanel = CETrackManager.LoadResultPopup(Vector3.right * 20f);
		StartCoroutine(DisplayResultPanel(delay));
	}

	private IEnumerator DisplayResultPanel(float delay)
	{
		UIPanelManager panelManager = UIPanelManager.instance;
		// The panel is parented to the panel manager and given one frame before it is cleared and
		// brought in.
		panelManager.MakeChild(m_resultPanel.gameObject);
		yield return null;

		yield return new WaitForSeconds(delay);
		m_resultPanel.ClearBeforeDisplay(false);
		
		UIPanel panel = m_resultPanel.GetComponent<UIPanel>();
		// The delegate sets transitionCompleted and disables the main camera once the panel's
		// transition ends.
		panel.AddTempTransitionDelegate(DisplayTransitionCompleted);
		UIPanelManager.instance.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);

		// Placing 1, 2 or 3 counts as success, matching the position-over-total text shown below.
		bool success = m_resultsInfo.carPosition < 4;
		m_resultPanel.Display(success);

		// Polls once per frame; the race is only reported as not visible after the transition has
		// finished.
		while (!transitionCompleted)
			yield return null;
		
		Singleton<CETrackManager>.Instance.OnRaceNotVisible();

		if (success) //success
		{
			m_resultPanel.InitResultLine(0, new CEResultLineText.InitParams("Success", string.Empty));
		}
		else //failure
		{
			m_resultPanel.InitResultLine(0, new CEResultLineText.InitParams("Failed", string.Empty));
		}

		yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
		
		if (success)
		{
			// The place is shown as position over total inside a colour tag that differs between
			// success and failure.
			m_resultPanel.InitResultLine(1, new CEResultLineText.InitParams("YOU ARE [#77E036]" + m_resultsInfo.carPosition + "/" + m_resultsInfo.carsTotalNumber + "[#FFFFFF] !" , string.Empty));
		}
		else //failure
		{
			m_resultPanel.InitResultLine(1, new CEResultLineText.InitParams("YOU ARE [#E50309]" + m_resultsInfo.carPosition + "/" + m_resultsInfo.carsTotalNumber + "[#FFFFFF] !", string.Empty));
		}

		yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);

		CEGameManager.LevelInfo currentLevelInfo = null;
		if (!CEGameManager.IsInGamePlusMode())
			currentLevelInfo = Singleton<CEGameManager>.Instance.GetCurrentLevelInfo();
		else
			currentLevelInfo = Singleton<CEGameManager>.Instance.GetCurrentLevelInfoPlus();
		
		// Awards ordered by objective: index 0 for reaching the top three, 1 for the top two, 2
		// for first place.
		float[] moneyPerPosition = new float[] { currentLevelInfo.awardLevel1, currentLevelInfo.awardLevel2, currentLevelInfo.awardLevel3};

		// Objectives are nested: place 3 meets only the first, place 2 the first two, place 1 all
		// three.
		bool objective1Done = m_resultsInfo.carPosition < 4;
		bool objective2Done = m_resultsInfo.carPosition < 3;
		bool objective3Done = m_resultsInfo.carPosition < 2;

		// Each objective line is shown whether met or not; a met one also plays a completion sound
		// and adds a pause before the next line.
		m_resultPanel.InitResultLine(2, new CEResultLinePosition.InitParams(objective1Done, moneyPerPosition[0]));
		if (objective1Done)
		{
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

		// ADDING sums every met objective's award, so place 2 with awards 100, 200 and 300 shows
		// +300, next to the collected collectible count.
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
		else //PER_TRACK (all money earned during the level is given at the end)
		{
			// PER_TRACK pays only the highest objective met, checked from first place down, times
			// the current difficulty's money coefficient; place 2 with awards 100, 200, 300 and
			// coefficient 1.5 pays 200 * 1.5 = 300.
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
			if(objectiveMoney != 0)
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.OBJECTIVE_MONEY);

			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
			
			// The value per collectible comes from the normal or game plus level info, the same
			// source as the awards above.
			float coinValue = 0f;
			if (!CEGameManager.IsInGamePlusMode())
				coinValue = Singleton<CEGameManager>.Instance.GetCurrentLevelInfo().collectibleValue;
			else
				coinValue = Singleton<CEGameManager>.Instance.GetCurrentLevelInfoPlus().collectibleValue;
			
			if(Singleton<CETrackManager>.Instance.GetCollectedCollectibles() != 0)
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.OBJECTIVE_MONEY);
			
			m_resultPanel.InitResultLine(6, new CEResultLineText.InitParams("+" + Singleton<CETrackManager>.Instance.GetCollectedCollectibles(), "x" + coinValue));

			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines);
			
			// Adds collectibles times their value, so 300 plus 5 collectibles worth 10 gives 350;
			// each money sound plays only for a nonzero amount.
			float totalGain = objectiveMoney + Singleton<CETrackManager>.Instance.GetCollectedCollectibles() * coinValue;

			if(totalGain != 0)
				Singleton<CESoundManager>.Instance.PlaySound((int)CESoundManager.SoundType.MONEY_EARNED);
			
			m_resultPanel.InitResultLine(7, new CEResultLineText.InitParams("+" + totalGain, string.Empty));

			yield return new WaitForSeconds(m_resultPanel.m_timeBetweenLines); 
			
			// Money is added only after every line has been shown, then the top bar is refreshed
			// to show the new balance.
			CEGameManager.AddMoney(totalGain);
			
			// refresh top bar top right
			m_resultPanel.RefreshTopBar();

			// In game plus mode the track index is offset by the number of levels, so game plus
			// races report under different event names.
			if (!CEGameManager.IsInGamePlusMode())
				Singleton<Analytics>.Instance.SendEvent("RaceEnd-" + Singleton<CESceneManager>.Instance.GetTrackIdx().ToString(), m_resultsInfo.carPosition.ToString(), CEOptionsManager.GetSelectedVehicle().ToString(), CEOptionsManager.GetDifficulty());
			else
				Singleton<Analytics>.Instance.SendEvent("RaceEnd-" + (Singleton<CEGameManager>.Instance.GetLevelsNumber() + Singleton<CESceneManager>.Instance.GetTrackIdx()).ToString(), m_resultsInfo.carPosition.ToString(), CEOptionsManager.GetSelectedVehicle().ToString(), CEOptionsManager.GetDifficulty());
		}
		
		// After a successful last level only the continue button appears and the coroutine ends,
		// so the quit and shop buttons are skipped.
		if (success && Singleton<CESceneManager>.Instance.IsLastLevel()) //Victory
		{
			m_resultPanel.DisplayNextButton("CONTINUE");
			yield break;
		}
		else if (success) //Victory
		{
			m_resultPanel.DisplayNextButton("NEXT LEVEL");
			m_resultPanel.DisplayTryAgainButton("RETRY");
			m_resultPanel.DisplayLevelsButtons("LEVELS");
		}
		else //Failure
		{
			m_resultPanel.DisplayNextButton("RETRY");
			m_resultPanel.DisplayLevelsLostButtons("LEVELS");
		}
		
		// Quit and shop buttons follow both the non-final success layout and the failure layout.
		m_resultPanel.DisplayQuitButton("QUIT");
		m_resultPanel.DisplayShopButton("SHOP");
	}
	
	/// <summary>
	/// Shared by both coroutines; the transition callbacks set it and the results coroutine's wait
	/// loop reads it.
	/// </summary>
	private bool transitionCompleted = false;
	private void DisplayTransitionCompleted(UIPanelBase panel, EZTransition transition)
	{
		transitionCompleted = true;
		
		Camera.main.enabled = false;
	}

	private void DisplayEndGameTransitionCompleted(UIPanelBase panel, EZTransition transition)
	{
		transitionCompleted = true;
	}

	public override void OnCarsLoaded()
	{
		CETrackManager trackManager = Singleton<CETrackManager>.Instance;
		
		CEIVehicleBehaviour.s_vehiclesInRace = trackManager.m_vehicles;

		// The AI controller gets every vehicle, the player car and the checkpoint distances, so
		// the track manager's vehicles and player car must already be set.
		CEAIVehicleController.Init(trackManager.m_vehicles, trackManager.GetPlayerCar(), Singleton<CECheckpointsContainer>.Instance.m_checkPointDistances);
	}

	public override void OnGameEnd(float delay = 0f)
	{
		// An existing end-game screen means the ending is already under way, so repeat calls are
		// ignored.
		if (Singleton<CEEndGameScreen>.Instance != null)
			return;

		var endGameScreen = CETrackManager.LoadEndGameScreen(Vector3.right * 20f);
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
		// The current panel is dismissed before the end-game screen is brought in.
		UIPanelManager.instance.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
		UIPanelManager.instance.BringIn(panel, UIPanelManager.MENU_DIRECTION.Forwards);

		endGameScreen.Display(CEGameManager.IsInGamePlusMode());

		// unlock the last car
		CEOptionsManager.SetCarAvailable(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
		// The last buyable vehicle is unlocked and made the selection; in TFVehicleLoader that id
		// gets the separate last pilot prefab.
		CEOptionsManager.SetSelectedVehicle(Singleton<CEGameManager>.Instance.GetBuyableVehicleCnt() - 1);
	}
}

/*
 * Switches scenes by build index. The home call records which menu panel to show and loads the
 * menu scene. A track load looks up the level's scene, shows the loading panel when called from
 * the menu, and loads the scene asynchronously. After any load except build index 0, unused assets
 * are purged; time scale is reset after every load.
 */
using UnityEngine;
using System.Collections;

// Very simple scene manager
public class CESceneManager : Singleton<CESceneManager>
{
	public enum ScenesIdx
	{
		SPLASH_SCREEN,
		MENU,
	}

	private int					m_trackIdx 			= 1;
	public CEMenuManager.Panels	m_panelToDisplay;
	
	public override void InitializeComponent()
	{
		
	}

	public void LoadHomeScene(CEMenuManager.Panels panelToDisplay)
	{
		m_panelToDisplay = panelToDisplay;
		Application.LoadLevel((int)ScenesIdx.MENU);
	}
	
	public void LoadTrackScene(int trackIdx)
	{
		CEGameManager.LevelInfo levelInfo = CEGameManager.Instance.GetLevelInfo(trackIdx);
		if (levelInfo != null)
		{
			m_trackIdx = trackIdx;
			int sceneIdx = levelInfo.sceneIdx;
			if (Application.loadedLevel == (int)ScenesIdx.MENU)
				// Display the loading screen before loading the level (to avoid the non-loaded texture display on slowest phones)
				CEMenuManager.Instance.DisplayPanel(CEMenuManager.Panels.LOADING);

			// Track numbers here start at 1 while the game manager takes a zero-based slot, so
			// track 3 loads slot 2. IsLastLevel relies on the same 1-based count.
			CEGameManager.Instance.SetTrackToLoad(m_trackIdx - 1);
			StartCoroutine(LoadTrackSceneAsync(sceneIdx));
		}
	}
	
	private IEnumerator LoadTrackSceneAsync(int sceneIdx)
	{
		AsyncOperation asyncLoad = Application.LoadLevelAsync(sceneIdx);
		yield return asyncLoad;
	}
	
	private void OnLevelWasLoaded(int level)
    {
        if (level > 0) // Not the main scene
        {
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
        }

		Time.timeScale = 1.0f;
    }
	
	public int GetTrackIdx()
	{
		return m_trackIdx;
	}
	
	public bool IsLastLevel()
	{
		return m_trackIdx == CEGameManager.Instance.GetLevelsNumber();
	}
}

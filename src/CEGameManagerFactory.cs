/*
 * Makes sure a game manager exists by instantiating the Resources prefab when none is registered
 * or found by tag or name.
 */
using UnityEngine;

/**
* Instantiate game manager
*/
public class CEGameManagerFactory : FlashReadyMonoBehaviour {

	[SerializeField]
	public string m_gameManagerPath = "CarEngine/Prefabs/GameManager/GameManager";

	[SerializeField]
	private string m_gameManagerTag = string.Empty;
	
	[SerializeField]
	private string m_gameManagerName = "GameManager";

	public override void InitializeComponent()
	{
        if (Singleton<CEGameManager>.Instance != null)
        {
            return;
        }

		GameObject currentGameManager = null;
		
		// find game engine
		if (string.IsNullOrEmpty (m_gameManagerTag)) {
			currentGameManager = GameObject.Find (m_gameManagerName); 
		} else {
			currentGameManager = GameObject.FindGameObjectWithTag (m_gameManagerTag);		
		}
		
		// if game manager doesn't exist, create it
		if (currentGameManager == null) {
			GameObject gameManagerPrefab = Resources.Load (m_gameManagerPath) as GameObject;	//Load the prefab.
			GameObject gameManager = (GameObject)Instantiate (gameManagerPrefab);		//Create an instance.
			gameManager.name = gameManagerPrefab.name;
		} 
	}
}

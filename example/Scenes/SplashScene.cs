// Scene 0: the false splash screen and the factory of the persistent GameManager.
using UnityEngine;

namespace Example
{
	public static class SplashScene
	{
		public static void Build()
		{
			GameObject splash = Fields.Obj("Splash");
			splash.AddComponent<CEFalseSplashScreen>();
			splash.AddComponent<CEGameManagerFactory>();
			splash.SetActive(true);
		}
	}
}

// The formula race: the player's and the opponents' formula cars, loaded from Resources by the track manager.
using UnityEngine;
using static Example.Fields;

namespace Example
{
	public static class FormulaPrefabs
	{
		public static void Register()
		{
		}

		/// <summary>The vehicle loader (and what it reads) on the menu's or the race's managers: it makes the garage previews and the race's vehicles.</summary>
		public static void AddLoader(GameObject managers)
		{
		}

		/// <summary>The formula race' loader, track info and vehicles' path in the race scene.</summary>
		public static void AddTo(GameObject managers, CETrackManager track)
		{
		}
	}
}

using UnityEngine;

/**
* Used by any order handler to load vehicles on track
*/
public abstract class CEIVehicleLoader : Singleton<CEIVehicleLoader> {
	
	#region abstract and virtual methods
	
	/**
	 * Load vehicles on tracks with their info
	 * 
	 * @param loadedTrack actual loaded track container
	 * @param vehicles array of vehicles which have been instantiated
	 * @param player the player instance
	 */
	public abstract void LoadVehicles(TGTrackContainer loadedTrack, CEVehicle[] vehicles, ref CEVehicle player, CEGameManager.LevelInfo levelInfo);

	/// <summary>
	/// Does nothing by default; subclasses override it to react after a track is loaded.
	/// </summary>
	public virtual void OnTrackLoaded(int trackId) {
	}

    /// <summary>
    /// The preview Transform is passed by ref so the loader can replace it with the instantiated
    /// preview.
    /// </summary>
    public abstract void LoadVehiclePreview(CEGameManager.BuyableVehicle vehicle, float height, ref Transform vehiclePreview, float beginningAngle, int vehicleId);

	#endregion

}

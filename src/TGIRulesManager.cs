/// <summary>
/// The scene's rules telling the track generator which part may follow another.
/// </summary>
public abstract class TGIRulesManager : Singleton<TGIRulesManager>
{
	#region abstract methods

	/// <summary>
	/// lastPart is null for the first part of a track.
	/// </summary>
	public abstract bool CanBeNextPart(TGITrackNodePart lastPart, TGITrackNodePart nextPart);

	#endregion
}

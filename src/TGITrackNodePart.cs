using UnityEngine;

/// <summary>
/// A track part as the generator chains it: what its entry and exit look like, its type and the
/// lowest level height it needs.
/// </summary>
public abstract class TGITrackNodePart : MonoBehaviour
{
	/// <summary>
	/// One end of a part; two parts join when the first one's exit equals the second one's entry.
	/// The values are the track designer's ids of a lane layout and of a slope.
	/// </summary>
	[System.Serializable]
	public class ConnectionParameters
	{
		public int m_lanesType;
		public int m_inclinationType;
	}

	public ConnectionParameters m_entryParameters = new ConnectionParameters();
	public ConnectionParameters m_exitParameters = new ConnectionParameters();

	#region abstract methods

	public abstract int GetTypeIdx();

	public abstract float GetLevelMinHeight();

	#endregion
}

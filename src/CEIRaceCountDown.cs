using UnityEngine;

/**
 * Interface for race countdown.
 */
public abstract class CEIRaceCountDown : MonoBehaviour 
{
	/**
	 * Know if the countdown was started.
	 */
	protected bool m_isStarted;
	/// <summary>
	/// Set by StartCountDown in subclasses. It is never reset here.
	/// </summary>
	public bool IsStarted
	{
		get { return m_isStarted; }
	}

	/**
	 * Start countdown.
	 */
	public abstract void StartCountDown(float delay);
}

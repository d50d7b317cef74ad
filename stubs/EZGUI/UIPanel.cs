// Stand-in for the EZ GUI library's UIPanelBase and UIPanel (not the library's code).
// Transitions are instant: BringIn shows the panel, Dismiss takes it off the screen (it stays
// active, as a panel moved out of view does), and the temporary transition delegates run right
// then, once.
using UnityEngine;

public abstract class UIPanelBase : MonoBehaviour
{
	public delegate void TransitionCompleteDelegate(UIPanelBase panel, EZTransition transition);

	/// <summary>The number the panel manager brings it in by.</summary>
	public int index;
	private TransitionCompleteDelegate m_tempTransitionDelegates;
	private bool m_isShown;

	/// <summary>Brought in and not dismissed since: on the screen.</summary>
	public bool IsShown
	{
		get { return m_isShown; }
	}

	public bool IsTransitioning
	{
		get { return false; }
	}

	/// <summary>Called once, when this panel's next transition ends.</summary>
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del)
	{
		m_tempTransitionDelegates += del;
	}

	public void BringIn()
	{
		gameObject.SetActive(true);
		m_isShown = true;
		EndTransition("Bring In");
	}

	public void Dismiss()
	{
		m_isShown = false;
		EndTransition("Dismiss");
	}

	private void EndTransition(string name)
	{
		TransitionCompleteDelegate del = m_tempTransitionDelegates;
		m_tempTransitionDelegates = null;
		if (del != null)
		{
			del(this, new EZTransition(name));
		}
	}
}

public class UIPanel : UIPanelBase
{
}

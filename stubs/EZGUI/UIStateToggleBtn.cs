// Stand-in for the EZ GUI library's UIStateToggleBtn (not the library's code).
using UnityEngine;

public class UIStateToggleBtn : AutoSpriteControlBase
{
	/// <summary>How many states the toggle cycles through.</summary>
	public int stateCount = 2;
	[SerializeField] private int m_stateNum;
	private int m_shownState;

	public int StateNum
	{
		get { return m_stateNum; }
	}

	/// <summary>Sets the toggle's state and calls the value-changed handlers.</summary>
	public void SetToggleState(int s, bool suppressTransition = false)
	{
		m_stateNum = s % stateCount;
		m_shownState = m_stateNum;
		CallChangeDelegates();
	}

	/// <summary>Only shows state s; StateNum is unchanged.</summary>
	public void SetState(int s)
	{
		m_shownState = s;
	}

	/// <summary>Host hook: a tap moves to the next state (wrapping) and calls the handlers.</summary>
	public void Tap()
	{
		SetToggleState(m_stateNum + 1);
	}
}

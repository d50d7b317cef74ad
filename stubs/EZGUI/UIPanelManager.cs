// Stand-in for the EZ GUI library's UIPanelManager (not the library's code).
// Its panels are the UIPanelBase components under it (AddChild/MakeChild put more there);
// one panel at a time is current: BringIn dismisses the current one and shows the chosen one.
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
	public enum MENU_DIRECTION { Forwards, Backwards }

	public static UIPanelManager instance { get; private set; }

	private UIPanelBase m_currentPanel;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void BringIn(int panelIndex, MENU_DIRECTION dir)
	{
		BringIn(FindPanel(transform, panelIndex), dir);
	}

	public void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
	{
		if (m_currentPanel != null && m_currentPanel != panel)
		{
			m_currentPanel.Dismiss();
		}
		m_currentPanel = panel;
		panel.BringIn();
	}

	public void BringInImmediate(int panelIndex)
	{
		BringIn(panelIndex, MENU_DIRECTION.Forwards);
	}

	public void Dismiss(MENU_DIRECTION dir)
	{
		if (m_currentPanel != null)
		{
			m_currentPanel.Dismiss();
			m_currentPanel = null;
		}
	}

	public void AddChild(GameObject go)
	{
		MakeChild(go);
	}

	public void MakeChild(GameObject go)
	{
		go.transform.parent = transform;
	}

	private static UIPanelBase FindPanel(Transform t, int panelIndex)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			UIPanelBase panel = child.GetComponent<UIPanelBase>();
			if (panel == null || panel.index != panelIndex)
			{
				panel = FindPanel(child, panelIndex);
			}
			if (panel != null)
			{
				return panel;
			}
		}
		return null;
	}
}

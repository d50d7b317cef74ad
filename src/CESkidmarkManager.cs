/*
 * Instantiates a new skidmark from the assigned prefab on each request and returns its CESkidmark
 * component, or null when no prefab is set.
 */
using UnityEngine;

public class CESkidmarkManager : Singleton<CESkidmarkManager>
{
	public GameObject m_skidmarkPrefab;

	public override void InitializeComponent()
	{
	}

	private void OnDestroy()
	{
		m_skidmarkPrefab = null;
	}

	public CESkidmark GetSkidmark()
	{
		if (m_skidmarkPrefab != null)
		{
			GameObject skidmarkObject = Object.Instantiate(m_skidmarkPrefab);
			return skidmarkObject.GetComponent<CESkidmark>();
		}
		return null;
	}
}

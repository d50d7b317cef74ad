using UnityEngine;

/// <summary>
/// Contains some additional data (pilots prefabs)
/// </summary>
public class TFVehiclesAddtionalData : CEIVehiclesAdditionalData
{
	public GameObject m_pilotPrefab;
	public GameObject m_lastPilotPrefab;

	/// <summary>
	/// Clears the prefab references when this component is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		m_pilotPrefab = null;
		m_lastPilotPrefab = null;
	}

	public override void InitializeComponent()
	{
	}
}

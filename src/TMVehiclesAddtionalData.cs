using UnityEngine;

/// <summary>
/// Contains some additional data (pilots prefabs and known pilots genders)
/// </summary>
public class TMVehiclesAddtionalData : CEIVehiclesAdditionalData
{
	//pilots we know the genders of
	[SerializeField] private bool[] m_areOpponentsPilotsMale;
	/// <summary>
	/// Indexed by buyable vehicle id; both arrays must be long enough for every id passed to
	/// IsPilotMale.
	/// </summary>
	[SerializeField] private bool[] m_arePlayablePilotsMale;

	//pilot prefabs
	public GameObject	m_malePrefab;
	public GameObject	m_femalePrefab;

	private void OnDestroy()
	{
		m_areOpponentsPilotsMale = null;
		m_arePlayablePilotsMale = null;
		
		m_malePrefab = null;
		m_femalePrefab = null;
	}

	public override void InitializeComponent()
	{
	}

	/// <summary>
	/// isOpponent selects the table: AI car index for opponents, buyable vehicle id for playable
	/// pilots.
	/// </summary>
	public bool IsPilotMale(int vehicleId, bool isOpponent)
	{
		if (isOpponent)
		{
			return m_areOpponentsPilotsMale[vehicleId];
		}
		else
		{
			return m_arePlayablePilotsMale[vehicleId];
		}
	}
}

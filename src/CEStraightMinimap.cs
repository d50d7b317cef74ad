/*
 * Places one icon per car along a straight on-screen line and moves each icon by the share of the
 * race that car has covered. Initialize computes the line's end points from the line button's size
 * and direction, creates a player or opponent icon for every car, and caches checkpoint distances
 * and the inverse of the total race distance. UpdateMinimap relies on that state, so it must run
 * after Initialize. It turns each car's lap, checkpoint and distance to the next checkpoint into a
 * ratio and smooths it against the previous call's value.
 */
using UnityEngine;

/**
 * Minimap in a straight line configuration.
 */
public class CEStraightMinimap : Singleton<CEStraightMinimap> 
{
	/**
	 * Different directions.
	 */
	public enum Direction
	{
		BOTTOM_TO_TOP = 0,
		TOP_TO_BOTTOM,
		LEFT_TO_RIGHT,
		RIGHT_TO_LEFT
	}
	
	/**
	 * Minimap.
	 */
	[SerializeField]
	private UIButton m_lineButton;
	/**
	 * Player Minimap icon prefab.
	 */
	public GameObject m_playerIconPrefab;
	/**
	 * Opponent minimap prefab.
	 */
	public GameObject m_opponentIconPrefab;
	/**
	 * Lines direction path.
	 */
	[SerializeField]
	private Direction m_lineDirection = Direction.BOTTOM_TO_TOP;
	/**
	 * Different car icons.
	 */
	private CEMinimapIcon[] m_carIcons;
	/**
	 * Begin position of the line.
	 */
	private Vector3 m_beginPosition;
	/**
	 * End position of the line.
	 */
	private Vector3 m_endPosition;
	
	/**
	 * Check points distances.
	 */
	private float[] m_checkPointDistances;
	/**
	 * Distance inverse.
	 */
	private float m_inverseMaxDistance;
	/**
	 * Keep of the last percents.
	 */
	private float[] m_lastPercents;

	/**
	 * Call once when the component is realized.
	 */
	public override void InitializeComponent()
	{
	}

	/**
	 * Init Minimap.
	 */
	public void Initialize(CEVehicle[] cars, CEVehicle player, int lapsToWin)
	{
		// Init start and end positions.
		Vector3 minimapPosition = m_lineButton.transform.position;
		// End points lie half the button's height or width either side of its centre, offset 0.1
		// along Vector3.back.
		switch (m_lineDirection)
		{
			// The reversed directions swap the begin and end points.
			case Direction.BOTTOM_TO_TOP:
				m_beginPosition = minimapPosition + Vector3.down * m_lineButton.height * 0.5f + Vector3.back * 0.1f;
				m_endPosition = minimapPosition + Vector3.up * m_lineButton.height * 0.5f + Vector3.back * 0.1f;
			break;
			case Direction.TOP_TO_BOTTOM:
				m_beginPosition = minimapPosition + Vector3.up * m_lineButton.height * 0.5f + Vector3.back * 0.1f;
				m_endPosition = minimapPosition + Vector3.down * m_lineButton.height * 0.5f + Vector3.back * 0.1f;
			break;
			case Direction.LEFT_TO_RIGHT:
				m_beginPosition = minimapPosition + Vector3.left  * m_lineButton.width * 0.5f + Vector3.back * 0.1f;
				m_endPosition = minimapPosition + Vector3.right * m_lineButton.width * 0.5f + Vector3.back * 0.1f;
			break;
			case Direction.RIGHT_TO_LEFT:
				m_beginPosition = minimapPosition + Vector3.right * m_lineButton.width * 0.5f + Vector3.back * 0.1f;
				m_endPosition = minimapPosition + Vector3.left * m_lineButton.width * 0.5f + Vector3.back * 0.1f;
			break;
		}
		// We init.
		m_carIcons = new CEMinimapIcon[cars.Length];
		for (int carIdx = 0; carIdx < cars.Length; ++carIdx)
		{
			// This is a reference comparison, so only the exact instance passed as player gets the
			// player prefab.
			if (cars[carIdx] == player)
			{
				m_carIcons[carIdx] = (Instantiate(m_playerIconPrefab, 
					m_beginPosition, 
					Quaternion.identity) as GameObject).GetComponent<CEMinimapIcon>();
			}
			else 
			{
				m_carIcons[carIdx] = (Instantiate(m_opponentIconPrefab, 
					m_beginPosition, 
					Quaternion.identity) as GameObject).GetComponent<CEMinimapIcon>();
			}
			m_carIcons[carIdx].Initialize(cars[carIdx]);
		}
		// The current percent is used to have a smooth behavior on minimap.
		m_lastPercents = new float[m_carIcons.Length];
		m_checkPointDistances = Singleton<CECheckpointsContainer>.Instance.m_checkPointDistances;
		// The total race length is the last checkpoint distance times the lap count; a value of
		// 500 with 3 laps stores 1/1500.
		m_inverseMaxDistance = 1.0f / (m_checkPointDistances[m_checkPointDistances.Length - 1] * lapsToWin);
	}

	/**
	 * Update the minimap.
	 */
	public void UpdateMinimap()
	{
		int checkPointLength = m_checkPointDistances.Length;
		for (int carIdx = 0; carIdx < m_carIcons.Length; ++carIdx)
		{
			CEVehicle car = m_carIcons[carIdx].m_linkedCar;
			int correctedLap = 0;
			// On the last checkpoint, the next index wraps to 0 through the modulo below, so one
			// lap is added to keep the ratio moving forward.
			if (car.m_currentCheckpoint.id == checkPointLength - 1)
			{
				correctedLap = 1;
			}
			// For lap 1, next checkpoint distance 300, lap length 500 and 40 units left, the ratio
			// is (500 + 300 - 36) / 1500 ≈ 0.509.
			float distanceRatio = ((car.m_currentLap + correctedLap) * m_checkPointDistances[checkPointLength - 1] 
				+ m_checkPointDistances[(car.m_currentCheckpoint.id + 1) % checkPointLength] 
				- car.GetDistanceToNextCheckpoint() * 0.9f) * 
					m_inverseMaxDistance;
			// Moves halfway from the previous value each call: a previous 0.4 and a new 0.5 give
			// 0.45. Values start at 0 because the array is freshly allocated.
			distanceRatio = Mathf.Lerp(m_lastPercents[carIdx], distanceRatio, 0.5f);
			m_lastPercents[carIdx] = distanceRatio;
			// Each icon is pushed a further 0.1 per car index along Vector3.back, so no two icons
			// share a depth.
			m_carIcons[carIdx].m_transform.position = Vector3.Lerp(m_beginPosition, 
			                                                       m_endPosition, 
			                                                       distanceRatio) + Vector3.back * (0.1f * carIdx);
		}
	}

	/**
	 * Destroy the component.
	 */
	private void OnDestroy ()
	{
		m_playerIconPrefab = null;
		m_opponentIconPrefab = null;
		m_lineButton = null;
		m_lastPercents = null;
		if (m_carIcons != null)
		{
			System.Array.Clear(m_carIcons, 0, m_carIcons.Length);
			m_carIcons = null;
		}
		m_checkPointDistances = null;
	}

	/**
	 * Hide the minimap.
	 */
	public void Hide()
	{
		m_lineButton.Hide(true);
		// Hide can be called before Initialize, when no icons exist yet.
		if (m_carIcons != null)
		{
			for (int carIconIdx = 0; carIconIdx < m_carIcons.Length; ++carIconIdx)
			{
				m_carIcons[carIconIdx].gameObject.SetActive(false);
			}
		}
	}
}

/*
 * Keeps an agent moving along a fixed-size buffer of path nodes that a shared manager fills and an
 * optional smoother adjusts after each fill. InitCommonData must run before any instance starts,
 * and InitializeComponent before StartPathfindingFromClosestNode. Each Update advances the current
 * node once the agent passes it, sets how far ahead the steering target sits from speed and
 * upcoming turning, and refills the buffer from the current node when the target nears its end.
 */
using UnityEngine;

public class CEPathfindingComponent : FlashReadyMonoBehaviour
{
	public const int C_MIN_OFFSET_NEW_PATH = 2;
	
    private static CEIPathfindingManager s_pathfindingManager;
    /// <summary>
    /// Per-node distances indexed by pathfindingNodeID, shared by all instances and summed during
    /// anticipation.
    /// </summary>
    private static float[] s_distancesBetweenNodes;

    [SerializeField]
    private LayerMask m_obstaclesLayers;

    /// <summary>
    /// Nodes between the current node and the steering target; Update never sets it below
    /// m_minAnticipationOffset.
    /// </summary>
    private int m_targetNodeOffset;
    private bool m_pathfindingStarted;
	private CEAstarNodeSimple[] m_road;
    private Transform m_transform;
	private int m_currentRoadNodeIdx;
    private Rigidbody m_rigidbody;
	
	[System.NonSerialized]
	public float m_currentCumulatedAngle;

    [SerializeField]
    private int m_maxRoadLength = 10;
    public float m_anticipationTime = 2f;
    public float m_anticipationCumulatedAngleCoef = 0.1f;
    public float m_maxAnticipationAngleCoef = 1.2f;
    public int m_minAnticipationOffset = C_MIN_OFFSET_NEW_PATH;

    [SerializeField]
    private int m_nodeOffsetBeforeNewPath = C_MIN_OFFSET_NEW_PATH;
	
	private bool		m_recheckTargetNextTime;
	
	[SerializeField]
	CEPathSmoother		m_pathSmoother;
	

    public override void InitializeComponent()
    {
        m_transform = transform;
        m_rigidbody = GetComponent<Rigidbody>();
        m_road = new CEAstarNodeSimple[m_maxRoadLength];
        m_anticipationTime *= m_anticipationTime;

        m_nodeOffsetBeforeNewPath = Mathf.Max(m_nodeOffsetBeforeNewPath, C_MIN_OFFSET_NEW_PATH);
    }

    void OnDestroy()
    {
        for (int i = 0; i < m_road.Length; ++i)
        {
            m_road[i] = null;
        }

        m_road = null;
        m_transform = null;
        m_rigidbody = null;
		
		m_pathSmoother = null;
    }

    public static void InitCommonData(float[] distancesBetweenNodes, CEIPathfindingManager pathfindingManager)
    {
        s_distancesBetweenNodes = distancesBetweenNodes;
        s_pathfindingManager = pathfindingManager;
    }

    public void StartPathfindingFromClosestNode()
    {
        int startNodeId = -1;
        // The current road node's ID is passed as a search hint when one exists; otherwise -1 is
        // sent.
        if (m_road != null && m_road[m_currentRoadNodeIdx] != null)
        {
            startNodeId = m_road[m_currentRoadNodeIdx].pathfindingNodeID;
        }
        CEIPathfindingNode closestNode = s_pathfindingManager.GetClosestNode(m_transform.position, m_obstaclesLayers, startNodeId);

        m_targetNodeOffset = m_minAnticipationOffset;

        s_pathfindingManager.RequestPathSimple(closestNode.id, m_road);
		
		if (m_pathSmoother != null)
		{
			m_pathSmoother.SmoothPath(m_road);
		}

        m_pathfindingStarted = true;
    }

    void Update()
    {
        if (!m_pathfindingStarted)
        {
            return;
        }

        Vector3 targetNodePosition = m_road[m_currentRoadNodeIdx].position;
        Vector3 vectorNodeToAgent = m_transform.position - targetNodePosition;
        Vector3 prevNodePosition = Vector3.zero;

        if (m_currentRoadNodeIdx != 0)
        {
            prevNodePosition = m_road[m_currentRoadNodeIdx - 1].position;
        }

        Vector3 nextNodePosition = Vector3.zero;
        if (m_currentRoadNodeIdx + 1 < m_road.Length)
        {
            nextNodePosition = m_road[m_currentRoadNodeIdx + 1].position;
        }
        else
        {
            // At the last buffer slot there is no next node, so the buffer is refilled starting
            // from it and the index is reset.
            s_pathfindingManager.RequestPathSimple(m_road[m_currentRoadNodeIdx].pathfindingNodeID, m_road);
			
			if (m_pathSmoother != null)
			{
				m_pathSmoother.SmoothPath(m_road);
			}
			
            m_currentRoadNodeIdx = 0;
			m_recheckTargetNextTime = true;
        }

        // Non-negative when the agent's offset from the target node points along the next segment,
        // meaning the agent has passed that node.
        float distancePastTargetNode = Vector3.Dot(vectorNodeToAgent, nextNodePosition - targetNodePosition);
        bool hasPassedTargetNode = false;

        if (distancePastTargetNode >= 0)
        {
            m_currentRoadNodeIdx += 1;
            hasPassedTargetNode = true;
        }

        if (hasPassedTargetNode || m_recheckTargetNextTime)
        {
			if (m_recheckTargetNextTime)
			{
				m_recheckTargetNextTime = false;
			}
			
            float distanceToCheck = 0;
            float sqrAgentSpeed = m_rigidbody.velocity.sqrMagnitude;
            m_currentCumulatedAngle = 0f;
            bool hasCalculatedRightAnticipation = false;

            // Below a squared speed of 10 the target falls back to the minimum offset.
            if (sqrAgentSpeed > 10)
            {
                for (int i = m_currentRoadNodeIdx; i < m_road.Length - 1; ++i)
                {
                    targetNodePosition = m_road[i].position;
                    nextNodePosition = m_road[i + 1].position;
                    distanceToCheck += s_distancesBetweenNodes[m_road[i].pathfindingNodeID];
                    // Turn angles in degrees are summed only from the second node past the current
                    // one onward.
                    if (i > m_currentRoadNodeIdx + 1)
                    {
                        prevNodePosition = m_road[i - 1].position;
                        m_currentCumulatedAngle += Vector3.Angle(nextNodePosition - targetNodePosition, targetNodePosition - prevNodePosition);
                    }

                    float anticipationMaxTime = 1f;
                    if (sqrAgentSpeed > 100)
                    {
                        anticipationMaxTime = (1 + m_currentCumulatedAngle * m_anticipationCumulatedAngleCoef);
                    }
                    anticipationMaxTime = Mathf.Clamp(anticipationMaxTime, 1f, m_maxAnticipationAngleCoef);
                    // Example: speed 10 gives sqrAgentSpeed 100, which is not above 100, so the
                    // factor is 1. With m_anticipationTime 2, squared to 4, a summed distance of
                    // 25 gives 625 / 100 = 6.25 > 4. The target is then set one node before node
                    // i.
                    if (distanceToCheck * distanceToCheck / sqrAgentSpeed > m_anticipationTime * anticipationMaxTime)
                    {
                        m_targetNodeOffset = Mathf.Max(i - m_currentRoadNodeIdx - 1, m_minAnticipationOffset);
                        hasCalculatedRightAnticipation = true;
                        break;
                    }
					else if (i == m_road.Length - m_nodeOffsetBeforeNewPath)
					{
						// Reaching the refill margin pins the target at that point and forces a
						// recheck on the next frame. The loop does not break here.
						m_targetNodeOffset = Mathf.Max(i - m_currentRoadNodeIdx - 1, m_minAnticipationOffset);
                        hasCalculatedRightAnticipation = true;
						
						m_recheckTargetNextTime = true;
					}
                }

                if (!hasCalculatedRightAnticipation)
                {
                    // If no node is far enough ahead, the offset shrinks by one per recheck
                    // instead of jumping straight to the minimum.
                    m_targetNodeOffset = Mathf.Max(m_minAnticipationOffset, m_targetNodeOffset - 1);
                }
            }
            else
            {
                m_targetNodeOffset = m_minAnticipationOffset;
            }
        }

        // Example: with length 10, target offset 2 and margin 2, at node 4 the sum 4 + 2 + 2 >= 10
        // - 2 triggers a refill from the current node.
        if (m_currentRoadNodeIdx + m_targetNodeOffset + m_nodeOffsetBeforeNewPath >= m_road.Length - m_targetNodeOffset)
        {
            s_pathfindingManager.RequestPathSimple(m_road[m_currentRoadNodeIdx].pathfindingNodeID, m_road);
			
			if (m_pathSmoother != null)
			{
				m_pathSmoother.SmoothPath(m_road);
			}
			
            m_currentRoadNodeIdx = 0;
			m_recheckTargetNextTime = true;
        }
    }

    public Vector3 GetCurrentTargetPosition()
    {
        // Has no bounds check, so callers must keep the sum inside the buffer.
        return m_road[m_currentRoadNodeIdx + m_targetNodeOffset].position;
    }
	
	public Vector3 GetWaypointPosition(int offsetFromCurrent)
	{
		return m_road[m_currentRoadNodeIdx + offsetFromCurrent].position;
	}

    public Vector3 GetSecondNextTargetPosition()
    {
        return m_road[m_currentRoadNodeIdx + m_targetNodeOffset + 2].position;
    }

    public Vector3 GetNextTargetPosition(int targetOffset)
    {
        return m_road[m_currentRoadNodeIdx + m_targetNodeOffset + targetOffset].position;
    }

	public float GetCurrentWaypointAllowedDistance()
	{
		return m_road[m_currentRoadNodeIdx].allowedDistance;
	}
	
    public float GetWaypointAllowedDistance(int targetOffset)
    {
        int targetNodeIdx = m_currentRoadNodeIdx + m_targetNodeOffset + targetOffset;
        // Index 0 and out-of-range indices both return float.MaxValue.
        if (targetNodeIdx > 0 && targetNodeIdx < m_road.Length)
            return m_road[m_currentRoadNodeIdx + m_targetNodeOffset + targetOffset].allowedDistance;

        return float.MaxValue;
    }
}

/*
 * Holds a track's ordered waypoints and answers three queries: the distance from each node to the
 * next, the nearest node to a point, and a run of consecutive nodes from a start index. The
 * distance and next-position queries always wrap from the last node back to node 0; the node run
 * wraps only when looping.
 */
using System;
using UnityEngine;

public class CEVehicleSimplePathfindingMap : CETPathfindinMap<CEVehicleSimpleWaypointNode>
{
    public const string PATHFINDING_NODE_MARKER_NAME = "pathfindingNode-";

    [SerializeField]
    CEVehicleSimpleWaypointNode[] m_pathfindingNodes;
    [System.NonSerialized]
    public float[] m_distanceBetweenNodes;
    [SerializeField]
    bool m_isLooping = true;
    [Range(0.01f, 1f)]
    [SerializeField]
    float m_smoothStep = 0.1f;

    public override void InitializeComponent()
    {
    }

    public void InitDistanceBetweenNodes()
    {
        m_distanceBetweenNodes = new float[m_pathfindingNodes.Length];

        int count = m_pathfindingNodes.Length;

        for (int i = 0; i < count; ++i)
        {
            m_distanceBetweenNodes[i] = (m_pathfindingNodes[(i + 1) % count].position - m_pathfindingNodes[i].position).magnitude;
        }
    }

    /// <summary>
    /// Linear scan by squared distance. With maxNodeId &gt;= 0, nodes with a larger id are ignored.
    /// Null is returned when no node qualifies.
    /// </summary>
    public CEIPathfindingNode GetClosestNode(Vector3 position, LayerMask obstaclesLayers, int maxNodeId)
    {
        CEVehicleSimpleWaypointNode closestNode = null;
        float minSqrDistance = float.MaxValue;
        float sqrDistance = 0;

        int count = m_pathfindingNodes.Length;
        for (int i = 0; i < count; ++i)
        {
            sqrDistance = Vector3.SqrMagnitude(position - m_pathfindingNodes[i].position);
            if (sqrDistance < minSqrDistance)
            {
                if (maxNodeId < 0 || m_pathfindingNodes[i].id <= maxNodeId)
                {
                    minSqrDistance = sqrDistance;
                    closestNode = m_pathfindingNodes[i];
                }
            }
        }

        return closestNode;
    }

    /// <summary>
    /// Fills every road slot, allocating empty slots from the pool. When looping, the index wraps,
    /// e.g. 10 nodes, start 8 and a road of 4 give 8, 9, 0, 1. Otherwise the start plus the road
    /// length must stay within the node count.
    /// </summary>
    public void GetNextNodes(int closestNodeID, CEAstarNodeSimple[] road, CEAStarNodeSimplePool nodePool)
    {
        int index = 0;
        for (int i = 0; i < road.Length; ++i)
        {
            if (road[i] == null)
            {
                road[i] = nodePool.Allocate();
            }
            if (m_isLooping)
            {
                index = (closestNodeID + i) % m_pathfindingNodes.Length;
            }
            else
            {
                index = (closestNodeID + i);
            }
            CEVehicleSimpleWaypointNode node = m_pathfindingNodes[index];
            road[i].Init(node.position, index, node.allowedDistance);
        }
    }

    public Vector3 GetNextNodePosition(int nodeID)
    {
        return m_pathfindingNodes[(nodeID + 1) % m_pathfindingNodes.Length].position;
    }
}

/*
 * Connects the waypoint map to pathfinding: on registration it computes node distances and shares
 * them with CEPathfindingComponent, closest-node lookups go straight to the map, and path requests
 * fill the road from the node pool and return true.
 */
using UnityEngine;

public class CEVehicleSimplePathfindingManager : CETPathfindingManager<CEVehicleSimplePathfindingMap>
{
    public override void InitializeComponent()
    {
        InitNodePool();
    }



    public override void OnRegisterMap()
    {
        m_map.InitDistanceBetweenNodes();
        CEPathfindingComponent.InitCommonData(m_map.m_distanceBetweenNodes, this);
    }

    public override CEIPathfindingNode GetClosestNode(Vector3 position, LayerMask obstaclesLayers, int maxNodeId = -1)
    {
        return m_map.GetClosestNode(position, obstaclesLayers, maxNodeId);
    }

    public override bool RequestPathSimple(int closestNodeID, CEAstarNodeSimple[] road)
    {
        m_map.GetNextNodes(closestNodeID, road, m_nodePool);
        return true;
    }
}

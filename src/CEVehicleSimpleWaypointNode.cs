/*
 * Serializable waypoint whose allowed distance defaults to 30, set together with the inherited id
 * and position.
 */
using UnityEngine;

[System.Serializable]
public class CEVehicleSimpleWaypointNode : CEIPathfindingNode
{
    public float allowedDistance = 30;

    public CEVehicleSimpleWaypointNode(int id, Vector3 position, float allowedDistance = 30)
    {
        this.id = id;
        this.position = position;
        this.allowedDistance = allowedDistance;
    }
}

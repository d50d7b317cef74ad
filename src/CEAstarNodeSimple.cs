using UnityEngine;

/// <summary>
/// One step of a requested road: a copy of a map node's position (which the path smoother may
/// move) with the map node it came from and that node's width.
/// </summary>
public class CEAstarNodeSimple
{
	public Vector3 position;
	public int pathfindingNodeID;
	public float allowedDistance;

	public void Init(Vector3 position, int pathfindingNodeID, float allowedDistance)
	{
		this.position = position;
		this.pathfindingNodeID = pathfindingNodeID;
		this.allowedDistance = allowedDistance;
	}
}

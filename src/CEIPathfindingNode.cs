using UnityEngine;

/// <summary>
/// A node of a pathfinding map; id is its index in the map's node array.
/// </summary>
[System.Serializable]
public abstract class CEIPathfindingNode
{
	public int id;
	public Vector3 position;
}

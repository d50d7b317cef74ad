using UnityEngine;

/// <summary>
/// Answers the agents' path requests on the registered map. Road steps come from m_nodePool,
/// which a subclass creates with InitNodePool.
/// </summary>
public abstract class CEIPathfindingManager : Singleton<CEIPathfindingManager>
{
	// Each agent keeps the steps of its road buffer (10 by default), so this serves 25 agents.
	protected const int C_NODE_POOL_SIZE = 256;

	protected CEAStarNodeSimplePool m_nodePool;

	protected void InitNodePool()
	{
		m_nodePool = new CEAStarNodeSimplePool(C_NODE_POOL_SIZE);
	}

	#region abstract methods

	/// <summary>
	/// Closest node to position; a maxNodeId of -1 means no limit on the node id.
	/// </summary>
	public abstract CEIPathfindingNode GetClosestNode(Vector3 position, LayerMask obstaclesLayers, int maxNodeId = -1);

	/// <summary>
	/// Fills road, in place, with the steps that start at closestNodeID; true when a road was found.
	/// </summary>
	public abstract bool RequestPathSimple(int closestNodeID, CEAstarNodeSimple[] road);

	#endregion
}

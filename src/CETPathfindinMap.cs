/// <summary>
/// Abstract generic map base constrained to a node type; adds no members.
/// </summary>
public abstract class CETPathfindinMap<T> : CEIPathfindinMap where T: CEIPathfindingNode
{

}

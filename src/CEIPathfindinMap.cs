/// <summary>
/// Base of the maps (node sets) a pathfinding manager works on.
/// </summary>
public abstract class CEIPathfindinMap : FlashReadyMonoBehaviour
{

}

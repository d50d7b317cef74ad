/// <summary>
/// Abstract manager holding a serialized map; RegisterMap assigns it, then calls the subclass's
/// OnRegisterMap hook.
/// </summary>
public abstract class CETPathfindingManager<T> : CEIPathfindingManager where T : CEIPathfindinMap
{
    [UnityEngine.SerializeField]
    protected T m_map;

    public abstract void OnRegisterMap();

    public void RegisterMap(T map)
    {
        this.m_map = map;
        this.OnRegisterMap();
    }
}

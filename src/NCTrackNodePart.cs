/// <summary>
/// Track node part.
/// Derived class from TGITrackNodePart 
/// </summary>

using UnityEngine;

public class NCTrackNodePart : TGITrackNodePart
{
    // Minimum level height
    public const float C_MIN_LEVEL_HEIGHT = 50f;

    public NCTrackParts.TrackType m_type;

    public override int GetTypeIdx()
    {
        return (int)m_type;
    }

    public override float GetLevelMinHeight()
    {
        return C_MIN_LEVEL_HEIGHT;
    }
}

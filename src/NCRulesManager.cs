/*
 * Decides whether one track part may follow another. A null last part is always allowed, and
 * otherwise the exit lane type and inclination of the last part must equal the entry values of the
 * next part.
 */
using UnityEngine;

public class NCRulesManager : TGIRulesManager
{
    public override void InitializeComponent()
    {
        
    }

    static public bool CanBeChosen(TGITrackNodePart lastPart, TGITrackNodePart nextPart)
    {
        if (lastPart == null)
        {
            return true;
        }

        NCTrackNodePart currentNodePart = lastPart as NCTrackNodePart;
        NCTrackNodePart possibleNextNodePart = nextPart as NCTrackNodePart;

        // Check if previous exit and next entry matches 
        if (currentNodePart.m_exitParameters.m_lanesType == possibleNextNodePart.m_entryParameters.m_lanesType
            && currentNodePart.m_exitParameters.m_inclinationType == possibleNextNodePart.m_entryParameters.m_inclinationType)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The instance override calls the static check so that callers without an instance can use the
    /// same rule.
    /// </summary>
    public override bool CanBeNextPart(TGITrackNodePart lastPart, TGITrackNodePart nextPart)
    {
        return CanBeChosen(lastPart, nextPart);
    }
}

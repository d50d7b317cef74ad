/*
 * Scene singleton exposing an inspector-assigned array of CEStartingPosition components; the
 * getter returns that same array, and destruction clears its entries before dropping it.
 */
using UnityEngine;

public class CEStartingPositionsContainer : Singleton<CEStartingPositionsContainer>
{
    [SerializeField]
    private CEStartingPosition[] m_startingPositions;
    
    public override void InitializeComponent()
    {
    }

    void OnDestroy()
    {
        if(m_startingPositions != null)
        {
            System.Array.Clear(m_startingPositions, 0, m_startingPositions.Length);
            m_startingPositions = null;
        }
    }

    public CEStartingPosition[] GetStartingPositions()
    {
        return m_startingPositions;
    }
}

/*
 * MonoBehaviour holding one public average allowed-distance value, with no logic.
 */
using UnityEngine;

public class CEPathfindingNodeViewer : MonoBehaviour
{
    public float averageAllowedDistance;

}

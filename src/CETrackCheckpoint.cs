/*
 * Component that carries only a public integer id.
 */
using UnityEngine;

public class CETrackCheckpoint : MonoBehaviour
{
    public int id;
}

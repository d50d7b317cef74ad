using UnityEngine;

/// <summary>
/// Base of the pieces a generated track is built from.
/// </summary>
public abstract class TGITrackPart : MonoBehaviour
{

}

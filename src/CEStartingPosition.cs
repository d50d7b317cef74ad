/*
 * Empty MonoBehaviour; it carries no data or behaviour of its own.
 */
using UnityEngine;

public class CEStartingPosition : MonoBehaviour
{
}

using UnityEngine;

/// <summary>
/// Plane helpers.
/// </summary>
public static class PlaneUtils
{
	/// <summary>
	/// The part of direction lying in the plane of planeNormal through planePoint; a direction does
	/// not depend on where the plane is, so planePoint is not read.
	/// </summary>
	public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 direction)
	{
		return direction - planeNormal * (Vector3.Dot(direction, planeNormal) / planeNormal.sqrMagnitude);
	}
}

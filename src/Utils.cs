using UnityEngine;

/// <summary>
/// Small vector helpers.
/// </summary>
public static class Utils
{
	/// <summary>
	/// Angle in degrees from v1 to v2, positive when turning clockwise about normal (the engine's
	/// left-handed rule), in -180..180.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 normal)
	{
		return System.MathF.Atan2(Vector3.Dot(normal, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	public static Vector3 AbsVector(Vector3 v)
	{
		return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
	}

	/// <summary>
	/// Seen from above (x, z), distance of c from the line through a and b: positive when c is left
	/// of the direction a to b, negative when right.
	/// </summary>
	public static float GetLeftCoef2D(Vector3 a, Vector3 b, Vector3 c)
	{
		float dx = b.x - a.x;
		float dz = b.z - a.z;
		return (dx * (c.z - a.z) - dz * (c.x - a.x)) / Mathf.Sqrt(dx * dx + dz * dz);
	}
}

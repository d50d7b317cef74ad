/*
 * Pins its own position to up to three planes built from an up axis and a forward direction.
 * CalculateNormals derives the other two axes with cross products, and UpdatePlaneOrigins moves
 * the planes to the current position. Each frame, AlignVector projects the transform onto the
 * planes picked by the X, Y and Z flags. IntersectVectorWithPlane raycasts onto a chosen plane.
 */
using UnityEngine;

public class CustomConstraintPlane : FlashReadyMonoBehaviour
{
	public enum SelectPlane
	{
		XZ = 0,
		XY = 1,
		YZ = 2
	}

	/// <summary>
	/// Each flag removes motion along its axis by projecting onto the plane normal to that axis.
	/// </summary>
	public bool X;

	public bool Y;

	public bool Z;

	public Vector3 yAxis = new Vector3(0f, 1f, 0f);

	public Vector3 forwardDir = new Vector3(1f, 0f, 0f);

	private Vector3 zAxis;

	private Vector3 xAxis;

	private bool zSet;

	private Plane XY;

	private Plane XZ;

	private Plane YZ;

	private Vector3 planeOrigin;

	private Vector3 myPosition;

	public override void InitializeComponent()
	{
		myPosition = base.transform.position;
		CalculateNormals();
		XZ = new Plane(yAxis.normalized, myPosition);
		XY = new Plane(zAxis.normalized, myPosition);
		YZ = new Plane(xAxis.normalized, myPosition);
	}

	private void Update()
	{
		CalculateNormals();
		UpdatePlaneOrigins();
		// Axes and planes are rebuilt from the previous position before aligning, so
		// SetConstraintNormals takes effect on the next Update.
		base.transform.position = AlignVector(base.transform.position);
		myPosition = base.transform.position;
	}

	public void SetConstraintNormals(Vector3 newYAxis, Vector3 newForwardDir)
	{
		yAxis = newYAxis.normalized;
		forwardDir = newForwardDir.normalized;
	}

	private Vector3 GetNormal(Vector3 a, Vector3 b, Vector3 c)
	{
		return Vector3.Cross(b - a, c - a).normalized;
	}

	public Vector3 AlignVector(Vector3 position)
	{
		// Until the Z lock engages, the planes pass through the last held position.
		if (!zSet)
		{
			planeOrigin = myPosition;
		}
		if (X)
		{
			position = ProjectVectorOnPlane(YZ.normal, position);
		}
		if (Y)
		{
			position = ProjectVectorOnPlane(XZ.normal, position);
		}
		if (Z)
		{
			if (!zSet)
			{
				// The point reached after the X and Y projections becomes the origin for every
				// later projection until Z is released.
				zSet = true;
				planeOrigin = position;
			}
			position = ProjectVectorOnPlane(XY.normal, position);
		}
		else if (zSet)
		{
			zSet = false;
		}
		return position;
	}

	public Vector3 ProjectVectorOnPlane(Vector3 normal, Vector3 vector)
	{
		// Projects through planeOrigin: the last held position, or where the Z lock engaged.
		return vector - Vector3.Dot(vector - planeOrigin, normal) * normal;
	}

	public Vector3 IntersectVectorWithPlane(Ray ray, SelectPlane selectPlane)
	{
		Plane plane = new Plane(Vector3.up, Vector3.zero);
		switch (selectPlane)
		{
		case SelectPlane.XZ:
			plane = XZ;
			break;
		case SelectPlane.XY:
			plane = XY;
			break;
		case SelectPlane.YZ:
			plane = YZ;
			break;
		}
		// If the ray misses the plane or runs parallel to it, Vector3.zero is returned.
		float enter = 100f;
		Vector3 result = Vector3.zero;
		if (plane.Raycast(ray, out enter))
		{
			result = ray.GetPoint(enter);
			Debug.DrawRay(ray.origin, ray.direction * enter, Color.green);
		}
		return result;
	}

	public Vector3 getZ()
	{
		return zAxis;
	}

	private void CalculateNormals()
	{
		// Gives cross(yAxis, forwardDir), normalized. With the default axes (0,1,0) and (1,0,0)
		// this is (0,0,-1), and xAxis then comes out as (-1,0,0).
		zAxis = GetNormal(myPosition, myPosition - yAxis, myPosition - forwardDir);
		xAxis = GetNormal(myPosition, myPosition - yAxis, myPosition - zAxis);
	}

	private void UpdatePlaneOrigins()
	{
		XZ.SetNormalAndPosition(yAxis.normalized, myPosition);
		XY.SetNormalAndPosition(zAxis.normalized, myPosition);
		YZ.SetNormalAndPosition(xAxis.normalized, myPosition);
	}

	private void OnDrawGizmos()
	{
		DrawDebugPlanes();
	}

	private void DrawDebugPlanes()
	{
		CalculateNormals();
		UpdatePlaneOrigins();
		Debug.DrawLine(base.transform.position, base.transform.position - XY.normal, Color.red);
		Debug.DrawLine(base.transform.position, base.transform.position - XZ.normal, Color.green);
		Debug.DrawLine(base.transform.position, base.transform.position - YZ.normal, Color.blue);
	}
}

/// <summary>
/// Which screen size an interface mesh follows: none, the width, the height, or both.
/// </summary>
public enum AxisSizeFit
{
	None,
	X,
	Y,
	XY
}

/// <summary>
/// Where a short row of items is placed.
/// </summary>
public enum AlignType
{
	LEFT,
	CENTER,
	RIGHT
}

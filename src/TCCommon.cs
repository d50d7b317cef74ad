/// <summary>
/// Bracketed hex color tags for success, failure and plain white text.
/// </summary>
public class TCCommon
{
	public const string C_SUCCESS_TAG = "[#77E036]";

	public const string C_FAILURE_TAG = "[#E50309]";

	public const string C_WHITE_TAG = "[#FFFFFF]";
}

using UnityEngine;

/// <summary>
/// An in-race touch control (input zone or stick) that CEGameButtonsManager enables, places and
/// initializes for the chosen input configuration.
/// </summary>
public abstract class IButton : FlashReadyMonoBehaviour
{
	#region public methods

	public abstract void InitButton();

	/// <summary>
	/// A disabled control reads as released.
	/// </summary>
	public void SetEnabled(bool isEnabled)
	{
		enabled = isEnabled;
	}

	/// <summary>
	/// Moves the control to a point of the UI camera's viewport; keepDepth keeps its current z
	/// (its GUI plane) instead of the viewport's depth.
	/// </summary>
	public void SetViewportPosition(Vector3 viewportPosition, bool keepDepth)
	{
		Transform controlTransform = transform;
		Vector3 position = Singleton<CEGameCameraUI>.Instance.GetComponent<Camera>().ViewportToWorldPoint(viewportPosition);
		if (keepDepth)
		{
			position.z = controlTransform.position.z;
		}
		controlTransform.position = position;
	}

	#endregion
}

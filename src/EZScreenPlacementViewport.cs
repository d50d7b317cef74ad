using UnityEngine;

/**
 * Same as EZScreenPlacement but uses viewport coordinates instead.
 */
public class EZScreenPlacementViewport : FlashReadyMonoBehaviour 
{
	/**
	 * Button placement in the viewport.
	 */
	public Vector3 m_viewportPlacement;
	/**
	 * We should use this version.
	 */
	public bool m_useEZScreenPlacement = false;

	/**
	 * Called once when the component is initialized.
	 */
	[ContextMenu ("Position Button")]
	public override void InitializeComponent ()
	{
		// The ContextMenu attribute lets this placement also be run from the editor.
		if (enabled == true)
		{	
			if (m_useEZScreenPlacement == true)
			{
				EZScreenPlacement screenPlacement = GetComponent<EZScreenPlacement>();
				// Anchoring to the bottom-left matches ViewportToScreenPoint, whose origin is also
				// the bottom-left corner.
				screenPlacement.relativeTo.horizontal = EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT;
				screenPlacement.relativeTo.vertical = EZScreenPlacement.VERTICAL_ALIGN.SCREEN_BOTTOM;
				Vector3 pixelPosition = screenPlacement.renderCamera.ViewportToScreenPoint(m_viewportPlacement);
				// The viewport z is passed through unchanged as the depth.
				screenPlacement.PositionOnScreen(Mathf.RoundToInt(pixelPosition.x), Mathf.RoundToInt(pixelPosition.y), m_viewportPlacement.z);
			}
			else 
			{
				GetComponent<EZGuiInputZone>().SetViewportPosition(m_viewportPlacement, true);
			}
		}
	}
}

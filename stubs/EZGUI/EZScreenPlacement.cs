// Stand-in for the EZ GUI library's EZScreenPlacement (not the library's code).
// Places its object at a pixel position on screen, counted from the bottom-left corner.
using System;
using UnityEngine;

public class EZScreenPlacement : MonoBehaviour
{
	public enum HORIZONTAL_ALIGN { SCREEN_LEFT }
	public enum VERTICAL_ALIGN { SCREEN_BOTTOM }

	[Serializable]
	public class RelativeTo
	{
		public HORIZONTAL_ALIGN horizontal;
		public VERTICAL_ALIGN vertical;
	}

	/// <summary>Pixels from the screen's left and bottom edges; z is the distance from the camera.</summary>
	public Vector3 screenPos;
	public RelativeTo relativeTo = new RelativeTo();
	[SerializeField] private Camera m_renderCamera;

	/// <summary>The camera that sees it (the main camera unless set).</summary>
	public Camera renderCamera
	{
		get { return m_renderCamera != null ? m_renderCamera : Camera.main; }
		set { m_renderCamera = value; }
	}

	public void PositionOnScreen(int x, int y, float depth)
	{
		screenPos = new Vector3(x, y, depth);
		PositionOnScreen();
	}

	public void PositionOnScreen()
	{
		transform.position = renderCamera.ViewportToWorldPoint(new Vector3(screenPos.x / Screen.width, screenPos.y / Screen.height, screenPos.z));
	}
}

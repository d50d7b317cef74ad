using UnityEngine;

/// <summary>
/// Mesh helpers for the interface meshes.
/// </summary>
public static class MeshUtils
{
	/// <summary>
	/// Scales a 1 by 1 interface mesh so that the orthographic camera shows it width by height
	/// pixels.
	/// </summary>
	public static void ResizeMeshToFitScreenSize(Renderer renderer, float width, float height, Camera camera)
	{
		float worldPerPixel = camera.orthographicSize * 2.0f / camera.pixelHeight;
		renderer.transform.localScale = new Vector3(width * worldPerPixel, height * worldPerPixel, 1.0f);
	}
}

using UnityEngine;

/// <summary>
/// Mesh helpers for the interface meshes.
/// </summary>
public static class MeshUtils
{
	/// <summary>
	/// Scales an interface mesh (drawn in its x, y plane) so that the orthographic camera shows it
	/// width by height pixels, whatever the size of the mesh itself.
	/// </summary>
	public static void ResizeMeshToFitScreenSize(Renderer renderer, float width, float height, Camera camera)
	{
		float worldPerPixel = camera.orthographicSize * 2.0f / camera.pixelHeight;
		Vector3 meshSize = renderer.GetComponent<MeshFilter>().sharedMesh.bounds.size;
		renderer.transform.localScale = new Vector3(width * worldPerPixel / meshSize.x, height * worldPerPixel / meshSize.y, 1.0f);
	}
}

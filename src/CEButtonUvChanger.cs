using UnityEngine;
using System.Collections;

public class CEButtonUvChanger : MonoBehaviour
{
	public Rect			m_buttonPartToDisplay;
	
	/// <summary>
	/// The mesh shared with other users; its UVs are read, this button's own copy gets the result.
	/// </summary>
	private Mesh		m_sourceMesh;
	
	/// <summary>
	/// Waits one frame before changing UVs.
	/// </summary>
	private IEnumerator Start()
	{
		yield return null;
		
		Display();
	}
	
	public void Display()
	{
		GetComponent<Renderer>().enabled = true;
		ChangeUV();
	}
	
	[ContextMenu("Change UV")]
	public void ChangeUV()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if (m_sourceMesh == null)
		{
			m_sourceMesh = meshFilter.sharedMesh;
			meshFilter.sharedMesh = Instantiate(m_sourceMesh);
		}
		Vector2[] uv = m_sourceMesh.uv;
		
		// Starts at opposite extremes so the first vertex sets both bounds.
		Vector2 minUv = Vector2.one;
		Vector2 maxUv = -Vector2.one;
		
		for (int i = 0; i < uv.Length; ++i)
		{
			minUv.x = Mathf.Min(minUv.x, uv[i].x);
			minUv.y = Mathf.Min(minUv.y, uv[i].y);
			maxUv.x = Mathf.Max(maxUv.x, uv[i].x);
			maxUv.y = Mathf.Max(maxUv.y, uv[i].y);
		}
		
		for (int i = 0; i < uv.Length; ++i)
		{
			// Maps the shared mesh's UVs into the chosen sub-rectangle, so running twice gives the
			// same result and the other users of the mesh keep theirs.
			uv[i].x = m_buttonPartToDisplay.x * (maxUv.x - minUv.x) + uv[i].x * m_buttonPartToDisplay.width;
			uv[i].y = m_buttonPartToDisplay.y * (maxUv.y - minUv.y) + uv[i].y * m_buttonPartToDisplay.height;
		}
		
		meshFilter.sharedMesh.uv = uv;
	}
}

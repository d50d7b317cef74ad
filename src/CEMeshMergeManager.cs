using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gathers the track's meshes by merge id, so that the meshes sharing an id are drawn as one.
/// </summary>
public class CEMeshMergeManager : Singleton<CEMeshMergeManager>
{
	private Dictionary<int, List<MeshFilter>> m_meshesToMerge = new Dictionary<int, List<MeshFilter>>();

	public override void InitializeComponent()
	{
	}

	public void RegisterMeshToMerge(MeshFilter meshFilter, int mergeMeshId)
	{
		List<MeshFilter> meshes;
		if (!m_meshesToMerge.TryGetValue(mergeMeshId, out meshes))
		{
			meshes = new List<MeshFilter>();
			m_meshesToMerge.Add(mergeMeshId, meshes);
		}
		meshes.Add(meshFilter);
	}

	/// <summary>
	/// Once the track is laid: the meshes of each id become one mesh in world space (vertices, uvs,
	/// triangles), on a new object drawn with the first mesh's material; the sources' renderers are
	/// switched off. The registered meshes are then forgotten.
	/// </summary>
	public void MergeMeshes()
	{
		foreach (KeyValuePair<int, List<MeshFilter>> meshes in m_meshesToMerge)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uv = new List<Vector2>();
			List<int> triangles = new List<int>();
			foreach (MeshFilter meshFilter in meshes.Value)
			{
				Mesh sourceMesh = meshFilter.sharedMesh;
				Vector3[] sourceVertices = sourceMesh.vertices;
				Vector2[] sourceUv = sourceMesh.uv;
				foreach (int vertexIdx in sourceMesh.triangles)
				{
					triangles.Add(vertices.Count + vertexIdx);
				}
				for (int i = 0; i < sourceVertices.Length; ++i)
				{
					vertices.Add(meshFilter.transform.TransformPoint(sourceVertices[i]));
					uv.Add(i < sourceUv.Length ? sourceUv[i] : Vector2.zero);
				}
				meshFilter.GetComponent<MeshRenderer>().enabled = false;
			}

			Mesh mergedMesh = new Mesh();
			mergedMesh.name = "MergedMesh" + meshes.Key;
			mergedMesh.vertices = vertices.ToArray();
			mergedMesh.uv = uv.ToArray();
			mergedMesh.triangles = triangles.ToArray();

			GameObject merged = new GameObject(mergedMesh.name);
			merged.AddComponent<MeshFilter>().sharedMesh = mergedMesh;
			merged.AddComponent<MeshRenderer>().sharedMaterial = meshes.Value[0].GetComponent<MeshRenderer>().sharedMaterial;
		}
		m_meshesToMerge.Clear();
	}
}

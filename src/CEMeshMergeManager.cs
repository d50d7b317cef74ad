using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gathers the track's meshes by merge id, so that the meshes sharing an id can be drawn as one.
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
}

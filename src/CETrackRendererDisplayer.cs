/*
 * On Awake it deactivates the object when the quality setting is below the minimum; otherwise, for
 * a non-negative merge id, it registers its MeshFilter with the mesh-merge manager when one
 * exists.
 */
using UnityEngine;

public class CETrackRendererDisplayer : MonoBehaviour
{
	public int m_mergeMeshId;
	public CEQualityManager.QualityType m_minQualityToDisplay = CEQualityManager.QualityType.HIGH;

	void Awake()
	{
		if(CEQualityManager.GetQualitySettings() < (int) m_minQualityToDisplay)
		{
			gameObject.SetActive(false);
		}
		else if(m_mergeMeshId > -1)
		{
			CEMeshMergeManager meshMergeManager = Singleton<CEMeshMergeManager>.Instance;
			if(meshMergeManager != null)
			{
				meshMergeManager.RegisterMeshToMerge(GetComponent<MeshFilter>(), m_mergeMeshId);
			}
		}
	}
}

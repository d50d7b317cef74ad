/*
 * On initialization, gives each listed material the shader named for the saved quality. The
 * quality value indexes each name array, so every array needs an entry per quality level.
 */
using UnityEngine;

public class CEShaderQualityManager : Singleton<CEShaderQualityManager>
{
	[System.Serializable]
	public class MaterialShaderInfo
	{
		public Material		material;
		public string[]		shaderNamePerQuality;

		~MaterialShaderInfo()
		{
			material = null;
			shaderNamePerQuality = null;
		}
	}
		
	[SerializeField]
	private MaterialShaderInfo[]		m_materialsInfo;

	public override void InitializeComponent()
	{
		int qualityType = CEQualityManager.GetQualitySettings();
		for (int i = 0; i < m_materialsInfo.Length; ++i)
		{
			m_materialsInfo[i].material.shader = Shader.Find(m_materialsInfo[i].shaderNamePerQuality[qualityType]);
		}
	}

	private void OnDestroy()
	{
		if (m_materialsInfo != null)
		{
			System.Array.Clear(m_materialsInfo, 0, m_materialsInfo.Length);
			m_materialsInfo = null;
		}
	}
}

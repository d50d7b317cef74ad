/*
 * Inspector list of resource names with a base path. GetResourcesIdx returns the index of the
 * first exact match, or -1 when the name is absent.
 */
using UnityEngine;

public class CEResourceDictionnary : Singleton<CEResourceDictionnary>
{
	public string			m_generalResourcePath;
	public string[]			m_resourcesNames;
	
	public override void InitializeComponent()
	{

	}
	
	private void OnDestroy()
	{
		m_resourcesNames = null;
	}
	
	public int GetResourcesIdx(string resourceName)
	{
		int idx = -1;
		for (int i = 0; i < m_resourcesNames.Length; ++i)
		{
			if (m_resourcesNames[i] == resourceName)
			{
				idx = i;
				break;
			}
		}
		
		return idx;
	}
}

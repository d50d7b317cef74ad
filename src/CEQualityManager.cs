/*
 * Applies and saves the graphics quality choice. Each QualityType maps, through an inspector
 * entry, to a named Unity quality level and an effects flag. On initialization the saved choice
 * (MEDIUM when none is saved) is applied. ChangeQuality switches the Unity level, then stores the
 * effects flag and the choice. Effects and camera distance are separate settings whose getters
 * store a default on first read.
 */
using UnityEngine;

// Quality manager, the good values should be done in the inspector
public class CEQualityManager : Singleton<CEQualityManager>
{
	public enum QualityType
	{
		LOW,
		MEDIUM,
		HIGH,
	}
	
	public enum CameraDistance
	{
		CLOSE,
		MEDIUM,
		FAR,
	}

	/// <summary>
	/// Indexed by the QualityType value, so the entries must follow LOW, MEDIUM, HIGH order.
	/// </summary>
	public CEQualityManager.QualityInfo[]		m_qualitiesInfo;
	
	// Shaders
	[System.Serializable]
	public class ShadersPerQuality
	{
		public string[]		shaderNamePerQuality;

		~ShadersPerQuality()
		{
			shaderNamePerQuality = null;
		}
	}
	
	public ShadersPerQuality[]		m_shadersPerQuality;

	public override void InitializeComponent()
	{	
		ChangeQuality(GetQualitySettings());
	}
	
	private void OnDestroy()
	{
		if (m_qualitiesInfo != null)
		{
			System.Array.Clear(m_qualitiesInfo, 0, m_qualitiesInfo.Length);
			m_qualitiesInfo = null;
		}
		
		if (m_shadersPerQuality != null)
		{
			System.Array.Clear(m_shadersPerQuality, 0, m_shadersPerQuality.Length);
			m_shadersPerQuality = null;
		}
	}

	public static int GetQualitySettings()
	{
		// The MEDIUM fallback is returned without being stored, unlike the effects and
		// camera-distance defaults.
		if (!PlayerPrefs.HasKey("Quality"))
			return (int)QualityType.MEDIUM;

		return PlayerPrefs.GetInt("Quality");
	}

	public void ChangeQuality(int newQualityType)
	{
		// Unity levels are matched by exact name; a name not in QualitySettings.names gives -1 and
		// leaves the current level in place.
		int qualitySettingsIdx = GetQualitySettingsIdxFromName(m_qualitiesInfo[newQualityType].linkedQualitySettingsName);
		if (qualitySettingsIdx != -1)
		QualitySettings.SetQualityLevel(qualitySettingsIdx, false);

		// Choosing a quality overwrites any separate effects setting with this entry's flag.
		SetUsingEffects(m_qualitiesInfo[newQualityType].isUsingEffects);
		SetQualitySettings(newQualityType);
	}
	
	private int GetQualitySettingsIdxFromName(string name)
	{
		string[] qualitySettingsNames = QualitySettings.names;
		for (int i = 0; i < qualitySettingsNames.Length; ++i)
		{
			if (name == qualitySettingsNames[i])
				return i;
		}
		
		return -1;
	}

	private static void SetQualitySettings(int qualityType)
	{
		PlayerPrefs.SetInt("Quality", qualityType);
		PlayerPrefs.Save();
	}
	
	public static void SetUsingEffects(bool useEffects)
	{
		PlayerPrefs.SetInt("Effects", useEffects ? 1 : 0);
		PlayerPrefs.Save();
	}
	
	public static bool IsUsingEffects()
	{
		if (PlayerPrefs.HasKey("Effects"))
			return PlayerPrefs.GetInt("Effects") == 1;
		
		// If no setting, set effects to on
		PlayerPrefs.SetInt("Effects", 1);
		PlayerPrefs.Save();
		return true;
	}

	public static void SetCameraDistance(int cameraDistance)
	{
		PlayerPrefs.SetInt("CameraDistance", cameraDistance);
		PlayerPrefs.Save();
	}
	
	public static int GetCameraDistance()
	{
		if (PlayerPrefs.HasKey("CameraDistance"))
			return PlayerPrefs.GetInt("CameraDistance");
		
		PlayerPrefs.SetInt("CameraDistance", (int)CameraDistance.FAR);
		PlayerPrefs.Save();
		return (int)CameraDistance.FAR;
	}
	
	[System.Serializable]
	public class QualityInfo
	{
		public QualityType		qualityType;
		public string 			linkedQualitySettingsName;
		public bool				isUsingEffects					= true;
	}
}

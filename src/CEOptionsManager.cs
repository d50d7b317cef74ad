/*
 * Game options stored in PlayerPrefs, plus per-difficulty coefficient tables set in the inspector.
 * The static setters save at once. Some getters store their default on first read (sound on,
 * three-button input, vehicle 0), while difficulty and vibrations fall back to a default without
 * writing it. Difficulty values index the coefficient arrays, so each array needs one entry per
 * Difficulty member, in enum order.
 */
using UnityEngine;

public class CEOptionsManager : Singleton<CEOptionsManager>
{
	public enum Difficulty
	{
		EASY,
		MEDIUM,
		HARD,
	}

	public enum InputTypes
	{
		GYRO,
		STICK,
		BUTTONS_3,
		BUTTONS_3_RIGHT,
		BUTTONS_3_LEFT,
		BUTTONS,
	}

	[SerializeField]
	private float[]			m_difficultyMaxSpeedCoef;
	[SerializeField]
	private float[]			m_difficultyAccCoef;
	[SerializeField]
	private float			m_gyroSensibility				= 1.0f;
	[SerializeField]
	private float[]			m_diffMoneyCoef					= { 0.5f, 1.0f, 1.5f };

	public override void InitializeComponent()
	{
		
	}
	
	private void OnDestroy()
	{
		m_difficultyMaxSpeedCoef = null;
		m_difficultyAccCoef = null;
		m_diffMoneyCoef = null;
	}
	
	/// <summary>
	/// An index past the inspector array's length throws IndexOutOfRangeException.
	/// </summary>
	public float GetDifficultyAccCoef(int difficulty)
	{
		return m_difficultyAccCoef[difficulty];
	}
	
	public float GetDifficultyMaxSpeedCoef(int difficulty)
	{
		return m_difficultyMaxSpeedCoef[difficulty];
	}
	
	public static void SetMuteOn(bool isSoundMute)
	{
		PlayerPrefs.SetInt("Mute", isSoundMute ? 1 : 0);
		PlayerPrefs.Save();
		// Besides saving the choice, this applies the mute at once by setting the global listener
		// volume to 0 or 1.
		AudioListener.volume = isSoundMute ? 0.0f : 1.0f;
	}
	
	public static bool IsSoundMute()
	{
		if (PlayerPrefs.HasKey("Mute"))
			return PlayerPrefs.GetInt("Mute") == 1;
		
		// If no setting, set sound to on
		PlayerPrefs.SetInt("Mute", 0);
		PlayerPrefs.Save();
		return false;
	}
	
	public static void SetInputType(int inputType)
	{
		PlayerPrefs.SetInt("Input", inputType);
		PlayerPrefs.Save();
	}
	
	public static int GetInputType()
	{
		if (PlayerPrefs.HasKey("Input"))
			return PlayerPrefs.GetInt("Input");
		
		// If no setting, store the three buttons input
		PlayerPrefs.SetInt("Input", (int)InputTypes.BUTTONS_3);
		PlayerPrefs.Save();
		return (int)InputTypes.BUTTONS_3;
	}
	
	/// <summary>
	/// Turning the gyro off selects the plain BUTTONS scheme, not the BUTTONS_3 default, so any
	/// other stored layout is replaced.
	/// </summary>
	public static void SetUsingGyro(bool useGyro)
	{
		if (useGyro)
			SetInputType((int)InputTypes.GYRO);
		else
			SetInputType((int)InputTypes.BUTTONS);
	}
	
	public static bool IsUsingGyro()
	{
		// Only GYRO counts; every other input type reads as not using the gyro.
		return GetInputType() == (int)InputTypes.GYRO;
	}

	public float GetGyroSensibility()
	{
		return m_gyroSensibility;
	}
	
	public static bool IsUsingVibrations()
	{
		return PlayerPrefs.GetInt("vibrations", 1) == 1;
	}
	
	public static void SetUsingVibrations(bool useVibrations)
	{
		if (useVibrations)
			PlayerPrefs.SetInt("vibrations", 1);
		else
			PlayerPrefs.SetInt("vibrations", 0);
		PlayerPrefs.Save();
	}
	
	public static bool IsVehicleAvailable(int carIdx)
	{
		// First car always unlocked
		if (carIdx == 0)
			return true;
		
		// Only the key's presence is checked, not its stored value.
		if (PlayerPrefs.HasKey("CarAvailable-" + carIdx))
			return true;

		return false;
	}
	
	public static void SetCarAvailable(int carIdx)
	{
		PlayerPrefs.SetInt("CarAvailable-" + carIdx, 1);
		PlayerPrefs.Save();
	}
	
	public static int GetSelectedVehicle()
	{
		if (PlayerPrefs.HasKey("SelectedVehicle"))
			return PlayerPrefs.GetInt("SelectedVehicle");
		
		// If no setting, set selected car to zero
		PlayerPrefs.SetInt("SelectedVehicle", 0);
		PlayerPrefs.Save();
		return 0;
	}
	
	public static void SetSelectedVehicle(int vehicleIdx)
	{
		PlayerPrefs.SetInt("SelectedVehicle", vehicleIdx);
		PlayerPrefs.Save();
	}
	
	public static void SetDifficulty(int difficulty)
	{
		PlayerPrefs.SetInt("Difficulty", difficulty);
		PlayerPrefs.Save();
	}
	
	public static int GetDifficulty()
	{
		return PlayerPrefs.GetInt("Difficulty", (int)Difficulty.MEDIUM);
	}

	/// <summary>
	/// For example, with no saved difficulty, MEDIUM (1) picks 1.0 from the default table, and HARD
	/// (2) picks 1.5.
	/// </summary>
	public float GetMoneyCoefCurrentDifficulty()
	{
		return m_diffMoneyCoef[GetDifficulty()];
	}					
}

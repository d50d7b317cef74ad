/*
 * Static helpers for km/h to m/s conversion and for MM:SS.mmm time strings.
 */
using System;
using UnityEngine;

public class CEVehicleUTils {

	public static float ConvertKmphToMeterPerSecond(float fKmphSpeed){
		// 0.2777777 is 1/3.6, so 100 km/h gives about 27.78 m/s.
		const float fKmphToMeterPerSecondCoef = 0.2777777f;
		return fKmphSpeed * fKmphToMeterPerSecondCoef;
	}
	
	/// <summary>
	/// 75.25 becomes 75250 ms and prints 01:15.250; hours are not shown.
	/// </summary>
	public static string SecondsToTime(float timeInSeconds){
		TimeSpan remainingTime = TimeSpan.FromMilliseconds(timeInSeconds * 1000);
		return remainingTime.Minutes.ToString("D2") + ":" +
				remainingTime.Seconds.ToString("D2") + "." +
				remainingTime.Milliseconds.ToString("D3");
	}
	
	/// <summary>
	/// Takes milliseconds: an int argument picks this overload, so SecondsToTime(1500) prints
	/// 00:01.500.
	/// </summary>
	public static string SecondsToTime(int timeInMilliSeconds){
		TimeSpan remainingTime = TimeSpan.FromMilliseconds(timeInMilliSeconds);
		return remainingTime.Minutes.ToString("D2") + ":" +
				remainingTime.Seconds.ToString("D2") + "." +
				remainingTime.Milliseconds.ToString("D3");
	}
}

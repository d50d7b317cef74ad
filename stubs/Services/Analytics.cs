// Stand-in for the analytics service (not its code): each event and page view prints a line.
using UnityEngine;

public class Analytics : Singleton<Analytics>
{
	public override void InitializeComponent()
	{
	}

	/// <summary>
	/// int.MinValue (the callers' "no value") leaves the value out.
	/// </summary>
	public void SendEvent(string category, string action, string label, int value = int.MinValue)
	{
		Debug.Log("Analytics: " + category + " / " + action + " / " + label + (value == int.MinValue ? string.Empty : " / " + value));
	}

	public void RegisterPageView(string page)
	{
		Debug.Log("Analytics: page " + page);
	}
}

/*
 * Singleton component whose initialization does nothing and which has no other behaviour.
 */
using UnityEngine;

public class CEGameCameraUI : Singleton<CEGameCameraUI>
{
	public override void InitializeComponent()
	{
	}
}

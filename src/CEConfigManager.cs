/*
 * Singleton whose constructor and initialization hook both do nothing.
 */
using UnityEngine;

public class CEConfigManager : Singleton<CEConfigManager>
{
	public CEConfigManager()
	{
	}

	public override void InitializeComponent()
	{
	}
}

/*
 * Maps the speed stat to index 0 and acceleration to index 1.
 */
using UnityEngine;

public class TCCharacsCalculator : CEICharacsCalculator
{
	public override void InitializeComponent()
	{
	}

	public override int GetSpeedIdx()
	{
		return 0;
	}

	public override int GetAccIdx()
	{
		return 1;
	}
}

/*
 * Holds the track's checkpoints and works out, for each one, the running straight-line distance
 * from the first checkpoint, following array order. InitializeComponent must run before
 * m_checkPointDistances is read.
 */
using System;
using UnityEngine;

public class CECheckpointsContainer : Singleton<CECheckpointsContainer>
{
	[Serializable]
	public class RunTimeCheckpoint
	{
		public Vector3 position;

		public int id;

		public RunTimeCheckpoint(int id, Vector3 position)
		{
			this.id = id;
			this.position = position;
		}
	}

	[SerializeField]
	private RunTimeCheckpoint[] m_checkpointsPosition;

	/// <summary>
	/// Entry i is the distance from checkpoint 0 to checkpoint i along the chain. On looping
	/// tracks, the last-to-first segment is not included.
	/// </summary>
	public float[] m_checkPointDistances;

	[SerializeField]
	private bool m_isTrackLooping = true;

	public override void InitializeComponent()
	{
		InitCheckPointDistances();
	}

	private void InitCheckPointDistances()
	{
		m_checkPointDistances = new float[m_checkpointsPosition.Length];
		// Needs at least one checkpoint, or this throws. Example: checkpoints at (0,0,0), (3,4,0)
		// and (3,4,12) give distances 0, 5 and 17.
		m_checkPointDistances[0] = 0f;
		Vector3 position = m_checkpointsPosition[0].position;
		Vector3 nextPosition = Vector3.zero;
		for (int i = 1; i < m_checkPointDistances.Length; i++)
		{
			nextPosition = m_checkpointsPosition[i].position;
			m_checkPointDistances[i] = m_checkPointDistances[i - 1] + (nextPosition - position).magnitude;
			position = nextPosition;
		}
	}

	private void OnDestroy()
	{
		m_checkPointDistances = null;
		for (int i = 0; i < m_checkpointsPosition.Length; i++)
		{
			m_checkpointsPosition[i] = null;
		}
		m_checkpointsPosition = null;
	}

	public RunTimeCheckpoint GetFirstCheckpoint()
	{
		return m_checkpointsPosition[0];
	}

	public RunTimeCheckpoint[] GetCheckpointsArray()
	{
		return m_checkpointsPosition;
	}

	public bool IsTrackLooping()
	{
		return m_isTrackLooping;
	}
}

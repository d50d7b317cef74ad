using UnityEngine;

/// <summary>
/// The skid marks left by one vehicle, kept as a ring of the last C_MAX_MARKS marks. Each mark
/// links to the one before it on the same trail, so a trail is drawn as joined segments.
/// </summary>
public class CESkidmark : MonoBehaviour
{
	public const int C_MAX_MARKS = 256;

	public struct Mark
	{
		public Vector3 position;
		public Vector3 normal;
		public float intensity;
		public int previousMark;
	}

	private Mark[] m_marks = new Mark[C_MAX_MARKS];
	private int m_markCount;

	/// <summary>
	/// Adds a mark after lastMark (-1 starts a new trail) and returns its index, to pass as lastMark
	/// next time. The oldest mark is overwritten once the ring is full.
	/// </summary>
	public int AddSkidMark(Vector3 position, Vector3 normal, float intensity, int lastMark)
	{
		int index = m_markCount % C_MAX_MARKS;
		m_marks[index].position = position;
		m_marks[index].normal = normal;
		m_marks[index].intensity = Mathf.Clamp01(intensity);
		m_marks[index].previousMark = lastMark;
		m_markCount++;
		return index;
	}
}

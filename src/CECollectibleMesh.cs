/*
 * Forwards renderer visibility to the parent collectible, so only meshes a camera sees get
 * rotated.
 */
using UnityEngine;

public class CECollectibleMesh : MonoBehaviour
{
	[SerializeField]
	private CECollectible m_parentCollectible;

	private void OnDestroy()
	{
		m_parentCollectible = null;
	}

	private void OnBecameVisible()
	{
		m_parentCollectible.m_isVisible = true;
	}

	private void OnBecameInvisible()
	{
		m_parentCollectible.m_isVisible = false;
	}
}

using UnityEngine;

/// <summary>
/// One line of the race result popup: Clear hides it, Initialize fills and shows it.
/// </summary>
public abstract class CEIResultLine : FlashReadyMonoBehaviour
{
	/// <summary>
	/// The line's texts.
	/// </summary>
	[SerializeField]
	protected CERaceResultItem m_item;

	void OnDestroy()
	{
		m_item = null;
	}

	#region public methods

	public void Clear()
	{
		m_item.gameObject.SetActive(false);
	}

	public abstract void Initialize(object data);

	#endregion

	#region protected methods

	protected void Show(string text, string secondaryText)
	{
		m_item.SetText(0, text);
		m_item.SetText(1, secondaryText);
		m_item.gameObject.SetActive(true);
	}

	#endregion
}

// Stand-in for the EZ GUI library's SpriteText (not the library's code).
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public float characterSize = 1f;
	[SerializeField] private string m_text = "";
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private bool m_hidden;

	public string Text
	{
		get { return m_text; }
		set { m_text = value; }
	}

	public Color Color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public void SetColor(Color c)
	{
		m_color = c;
	}

	public void SetCharacterSize(float size)
	{
		characterSize = size;
	}

	public void Hide(bool tf)
	{
		m_hidden = tf;
	}

	public bool IsHidden()
	{
		return m_hidden;
	}
}

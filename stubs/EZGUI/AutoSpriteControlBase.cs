// Stand-in for the EZ GUI library's AutoSpriteControlBase (not the library's code): the control base of buttons, toggles and bars.
using UnityEngine;

public abstract class AutoSpriteControlBase : MonoBehaviour, IUIObject
{
	public float width = 1f;
	public float height = 1f;
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private bool m_hidden;
	[SerializeField] private SpriteText m_spriteText;
	private EZValueChangedDelegate m_changeDelegate;

	public Color Color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public void SetColor(Color c)
	{
		m_color = c;
	}

	/// <summary>The label: the SpriteText on this object or on a direct child, unless one was set.</summary>
	public SpriteText spriteText
	{
		get
		{
			if (m_spriteText == null)
			{
				m_spriteText = GetComponent<SpriteText>();
				for (int i = 0; m_spriteText == null && i < transform.childCount; i++)
				{
					m_spriteText = transform.GetChild(i).GetComponent<SpriteText>();
				}
			}
			return m_spriteText;
		}
		set { m_spriteText = value; }
	}

	public string Text
	{
		get { return spriteText == null ? "" : spriteText.Text; }
		set
		{
			if (spriteText == null)
			{
				m_spriteText = gameObject.AddComponent<SpriteText>();
				m_spriteText.Hide(m_hidden);
			}
			m_spriteText.Text = value;
		}
	}

	/// <summary>Hides or shows the control and its label.</summary>
	public void Hide(bool tf)
	{
		m_hidden = tf;
		if (spriteText != null)
		{
			spriteText.Hide(tf);
		}
	}

	public bool IsHidden()
	{
		return m_hidden;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del)
	{
		m_changeDelegate = del;
	}

	public void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		m_changeDelegate += del;
	}

	public void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		m_changeDelegate -= del;
	}

	protected void CallChangeDelegates()
	{
		if (m_changeDelegate != null)
		{
			m_changeDelegate(this);
		}
	}
}

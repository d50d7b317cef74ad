/*
 * Result row that writes strings into its serialized SpriteText slots by index; indexes at or past
 * the array length are ignored.
 */
using UnityEngine;

public class CERaceResultItem : FlashReadyMonoBehaviour
{
	[SerializeField]
	private SpriteText[] m_texts = null;

	public override void InitializeComponent() {
	}

	public void SetText( int textIdx, string text ) {
		if( textIdx < m_texts.Length ) {
			m_texts[ textIdx ].Text = text;
		}
	}

	void OnDestroy() {
		if( m_texts != null ) {
			System.Array.Clear( m_texts, 0, m_texts.Length );
			m_texts = null;
		}
	}
}

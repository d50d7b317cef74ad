// Stand-in for the EZ GUI library's UIButton (not the library's code).
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public CONTROL_STATE controlState = CONTROL_STATE.NORMAL;
	private Rect m_uvs = new Rect(0, 0, 1, 1);
	private Texture2D m_texture;

	public void SetUVs(Rect uvs)
	{
		m_uvs = uvs;
	}

	public void SetTexture(Texture2D tex)
	{
		m_texture = tex;
	}

	/// <summary>Host hook: a finger goes down (ACTIVE) or lifts off (NORMAL, then the value-changed handlers run).</summary>
	public void SetPressed(bool down)
	{
		if (down)
		{
			controlState = CONTROL_STATE.ACTIVE;
		}
		else if (controlState == CONTROL_STATE.ACTIVE)
		{
			controlState = CONTROL_STATE.NORMAL;
			CallChangeDelegates();
		}
	}

	/// <summary>Host hook: a tap, as a finger would.</summary>
	public void Tap()
	{
		SetPressed(true);
		SetPressed(false);
	}
}

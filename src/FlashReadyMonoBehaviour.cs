using UnityEngine;

/// <summary>
/// Base of the game's behaviours: the engine's Awake runs InitializeComponent, which every
/// subclass overrides instead of defining Awake itself.
/// </summary>
public abstract class FlashReadyMonoBehaviour : MonoBehaviour
{
	#region engine messages

	protected void Awake()
	{
		InitializeComponent();
	}

	#endregion

	#region abstract methods

	public abstract void InitializeComponent();

	#endregion
}

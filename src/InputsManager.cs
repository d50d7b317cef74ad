/// <summary>
/// Switch of the race's touch input: while it is disabled (pause, race end) the input zones read
/// as released and ignore taps.
/// </summary>
public class InputsManager : Singleton<InputsManager>
{
	public override void InitializeComponent()
	{
	}

	#region public methods

	public void Enable()
	{
		enabled = true;
	}

	public void Disable()
	{
		enabled = false;
	}

	#endregion
}

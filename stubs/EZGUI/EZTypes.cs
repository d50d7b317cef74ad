// Stand-in for the EZ GUI library's IUIObject, EZValueChangedDelegate and EZTransition types (not the library's code).

/// <summary>The interface the controls implement; value-changed handlers receive the control.</summary>
public interface IUIObject
{
	void SetValueChangedDelegate(EZValueChangedDelegate del);
	void AddValueChangedDelegate(EZValueChangedDelegate del);
	void RemoveValueChangedDelegate(EZValueChangedDelegate del);
}

public delegate void EZValueChangedDelegate(IUIObject obj);

/// <summary>A panel transition, handed to the transition-complete delegates.</summary>
public class EZTransition
{
	public string name;

	public EZTransition(string name)
	{
		this.name = name;
	}
}

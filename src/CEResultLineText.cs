/// <summary>
/// Result line made of a text and a second text beside it (e.g. coins and their value).
/// </summary>
public class CEResultLineText : CEIResultLine
{
	public class InitParams
	{
		public string text;
		public string secondaryText;

		public InitParams(string text, string secondaryText)
		{
			this.text = text;
			this.secondaryText = secondaryText;
		}
	}

	public override void InitializeComponent()
	{
	}

	/// <summary>
	/// data is an InitParams, or any other value shown alone as the text.
	/// </summary>
	public override void Initialize(object data)
	{
		InitParams initParams = data as InitParams;
		if (initParams == null)
		{
			initParams = new InitParams(data.ToString(), string.Empty);
		}
		Show(initParams.text, initParams.secondaryText);
	}
}

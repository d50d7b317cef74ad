/// <summary>
/// Result line of one position objective: its award, green when reached, red otherwise.
/// </summary>
public class CEResultLinePosition : CEIResultLine
{
	public const string C_DONE_COLOR = "[#77E036]";
	public const string C_FAILED_COLOR = "[#E50309]";

	public class InitParams
	{
		public bool isObjectiveDone;
		public float money;

		public InitParams(bool isObjectiveDone, float money)
		{
			this.isObjectiveDone = isObjectiveDone;
			this.money = money;
		}
	}

	public override void InitializeComponent()
	{
	}

	public override void Initialize(object data)
	{
		InitParams initParams = (InitParams)data;
		Show((initParams.isObjectiveDone ? C_DONE_COLOR : C_FAILED_COLOR) + "+" + initParams.money, string.Empty);
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the promotions of CEAutoPromoManager on the home panel, a new one every
/// m_timeBetweenPromos seconds while the panel is displayed.
/// </summary>
public class CEAutopromoCarousel : Singleton<CEAutopromoCarousel>
{
	[SerializeField]
	private float m_timeBetweenPromos = 5f;

	public override void InitializeComponent()
	{
	}

	#region public methods

	public void DisplayAutopromo()
	{
		StopAllCoroutines();
		StartCoroutine(TurnPromos());
	}

	public void OnPanelHidden()
	{
		StopAllCoroutines();
	}

	#endregion

	/// <summary>
	/// Also shows the promotions once they are loaded, when they were not yet at the first turn.
	/// </summary>
	private IEnumerator TurnPromos()
	{
		while (true)
		{
			CEAutoPromoManager promoManager = Singleton<CEAutoPromoManager>.Instance;
			if (promoManager != null)
			{
				promoManager.DisplayAutopromo();
			}
			yield return new WaitForSeconds(m_timeBetweenPromos);
		}
	}
}

// Stand-in for the game's ad manager and its ad network (not their code): no network, no ad shown;
// each ad request prints a line, a requested interstitial is ready at once, and every ad counts as watched.
using System;
using UnityEngine;

public class CEAdsManager : Singleton<CEAdsManager>
{
	private static int s_unavailableInterstitials;
	private bool m_isInterstitialReady;
	private Action m_onInterstitialEnd;

	public override void InitializeComponent()
	{
	}

	public void HideBanner(bool hide)
	{
		Debug.Log(hide ? "Ads: banner hidden" : "Ads: banner shown");
	}

	public void RequestInterstitial(bool displayWhenReady)
	{
		Debug.Log("Ads: interstitial requested");
		m_isInterstitialReady = true;
		if (displayWhenReady)
		{
			DisplayInterstitial();
		}
	}

	public bool IsInterstitialReady()
	{
		return m_isInterstitialReady;
	}

	public void SetOnInterstialEndDelegate(Action onEnd)
	{
		m_onInterstitialEnd = onEnd;
	}

	public void DisplayInterstitial()
	{
		Debug.Log("Ads: interstitial watched");
		m_isInterstitialReady = false;
		if (m_onInterstitialEnd != null)
		{
			m_onInterstitialEnd();
		}
	}

	public static void AddUnavailableInterstitial()
	{
		s_unavailableInterstitials++;
		Debug.Log("Ads: interstitial unavailable (" + s_unavailableInterstitials + ")");
	}

	public void DisplayRewardedVideoAd(Action<bool> onCompleted)
	{
		Debug.Log("Ads: rewarded video watched");
		onCompleted(true);
	}
}

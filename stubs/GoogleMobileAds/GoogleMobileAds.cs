// Stand-in for Google Mobile Ads, legacy API (GoogleMobileAds.Api): plain, an ad loads at once and a show runs through to its reward.
using System;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		internal static string appId;

		public static void Initialize(string appId)
		{
			MobileAds.appId = appId;
		}
	}

	/// A request; the stand-in's ads need no targeting, so its keywords are not kept.
	public class AdRequest
	{
		public class Builder
		{
			public Builder AddKeyword(string keyword)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
	}

	public class Reward : EventArgs
	{
	}

	/// The one rewarded video slot: LoadAd makes an ad ready, Show plays it (opening, started, rewarded, closed) and uses it up.
	public class RewardBasedVideoAd
	{
		public static readonly RewardBasedVideoAd Instance = new RewardBasedVideoAd();

		bool loaded;

		public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdStarted, OnAdClosed, OnAdLeavingApplication;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<Reward> OnAdRewarded;

		public void LoadAd(AdRequest request, string adUnitId)
		{
			if (MobileAds.appId == null)
			{
				OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
				return;
			}
			loaded = true;
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		public void Show()
		{
			if (!loaded)
				return;
			loaded = false;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdStarted?.Invoke(this, EventArgs.Empty);
			OnAdRewarded?.Invoke(this, new Reward());
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}

/*
 * Drives the rewarded-video flow of AdsMimenia through a scene and checks when a video is ready,
 * what the show callback reports and what is saved. Build starts a player from a JSON save (level
 * 5 by default) and adds the ads object. Each Show appends the callback's bool to results, so
 * tests compare that list. Reload advances 5.3 s in 0.1 s steps, just past the 5 s after which the
 * first test finds a video ready.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GoogleMobileAds.Api;
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
	readonly List<bool> results = new List<bool>();
	static bool Ready => AdsMimenia.RewardVideoReady();

	Player Build(string save = "{\"lvl\":5}")
	{
		var p = Start(save);
		Scene.Ads();
		return p;
	}

	void Show() => AdsMimenia.ShowRewardVideo(results.Add);

	static void Reload() => Host.Run(5.3f, 0.1f);

	[Fact]
	public void VideoAskedAfter5sRewardsAndPoolSavedOnPause()
	{
		Build();
		var second = Scene.Ads();
		Frames(4.9f);
		// The second ads object tests false, so only the first one survives.
		Assert.False(second);
		Assert.False(Ready);
		Frames(0.2f);
		Assert.True(Ready);
		Show();
		Assert.Equal(new[] { true }, results);
		Assert.False(Ready);
		Reload();
		Assert.True(Ready);
		Host.Pause(true);
		var ads = JsonObject.FromJson(PlayerPrefs.GetString("ads"));
		// One video was shown and another loaded, so the pool saved on pause is 2; the show was
		// one Reload earlier, well within the 15 allowed for last.
		Assert.Equal(2, ads.Get("pool", 0));
		Assert.InRange(ads.Get("last", 0L), Clocks.time - 15, Clocks.time);
		Assert.Empty(Errors);
	}

	[Fact]
	public void OnlyForTheActiveCurrentPlayerFromLevel5()
	{
		var p = Build("{\"lvl\":4}");
		Reload();
		Assert.False(Ready);
		p.LevelUp();
		Assert.True(Ready);
		Player.Active = Scene.Player();
		Assert.False(Ready);
	}

	[Theory]
	[InlineData("OnAdClosed")]
	[InlineData("OnAdFailedToLoad")]
	[InlineData("OnAdLeavingApplication")]
	public void CloseFailureOrLeavingReportFalseAndAskAgain(string evt)
	{
		Build();
		var ad = RewardBasedVideoAd.Instance;
		Reload();
		// The private event is read by reflection so it can be raised as the ad itself would; h
		// removes itself first so only the first opening raises it.
		var raise = (MulticastDelegate)typeof(RewardBasedVideoAd).GetField(evt, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ad);
		EventHandler<EventArgs> h = null;
		h = (s, e) =>
		{
			ad.OnAdOpening -= h;
			raise.DynamicInvoke(ad, evt == "OnAdFailedToLoad" ? new AdFailedToLoadEventArgs() : EventArgs.Empty);
		};
		ad.OnAdOpening += h;
		Show();
		Assert.Equal(new[] { false }, results);
		Reload();
		Assert.True(ad.IsLoaded());
	}

	[Fact]
	public void PoolRefillsPerCooldownUpToSizeFromSpendingPower()
	{
		Build("{\"lvl\":5,\"ltv\":{\"gem\":100}}");
		for (int i = 0; i < 5; i++)
		{
			Reload();
			Show();
		}
		Reload();
		// With gem spending of 100, five videos empty the pool; about 300 s later (5.3 + 295) one
		// is ready again, and after 3000 s more exactly five more can be shown, so the pool stops
		// at five.
		Assert.False(Ready);
		Host.Run(295, 1);
		Assert.True(Ready);
		Host.Run(3000, 1);
		for (int i = 0; i < 5; i++)
		{
			Show();
			Reload();
		}
		Assert.False(Ready);
		Assert.Equal(10, results.Count);
	}

	[Fact]
	public void PoolAndLastShowRestoredAtStart()
	{
		// A save with last set to now and a pool of 1 allows just one video, with no refill in the
		// seconds that follow.
		PlayerPrefs.SetString("ads", "{\"last\":" + Clocks.time + ",\"pool\":1}");
		Build();
		Reload();
		Show();
		Reload();
		Assert.Equal(new[] { true }, results);
		Assert.False(Ready);
	}
}

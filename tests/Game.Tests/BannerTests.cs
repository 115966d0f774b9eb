/*
 * Runs BannerRouter against a tab-separated table and image files written to the test folder,
 * checking the reports sent to the test server, which banners are downloaded, picked and shown,
 * and what a click or an installed game leads to. Table writes the files and rows; Build starts a
 * player and the router, then waits for the first report and all downloads. Sent and Files read
 * back the server's events and the downloaded files, and reports are compared whole as the server
 * received them.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BannerTests : GameTest
{
	/// <summary>
	/// A row's link is this prefix plus its game letter, which matches the "com." package names put
	/// in NativeDevice.InstalledPackages.
	/// </summary>
	const string Link = "https://store/details?id=com.";
	static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
	string table;
	Player player;

	static string[] Sent => Scene.Server.Events.Select(e => e["event"]).ToArray();

	/// The file names kept as type digit and game letter, e.g. "1a".
	string[] Files => Directory.Exists(Dir + "/twist") ? Directory.GetFiles(Dir + "/twist").Select(f => Path.GetFileName(f)[0] + f.Substring(f.Length - 1)).OrderBy(f => f).ToArray() : new string[0];

	/// Rows like "a3": game a (checksum ca3), weight 3; its art a.png and icon ai.png are served.
	void Table(params string[] rows)
	{
		foreach (var r in rows)
		{
			File.WriteAllBytes(Path.Combine(Dir, r[0] + ".png"), Png);
			File.WriteAllBytes(Path.Combine(Dir, r[0] + "i.png"), Png);
		}
		// Row "a3" puts 3 in perc; the time column is 5 for every row.
		File.WriteAllText(table, "Name\tchecksum\tLINK\tart\ticon\tperc\ttime\n" + string.Concat(rows.Select(r =>
			$"Game {r[0]}\tc{r}\t{Link}{r[0]}\t{r[0]}.png\t{r[0]}i.png\t{r.Substring(1)}\t5\n")));
	}

	/// The scene at the level with the router; twist (if given) is its saved state; returns after its first report and downloads.
	BannerRouter Build(int level, string twist, params string[] rows)
	{
		table = Path.Combine(Dir, "t.tsv");
		Table(rows);
		player = Start("{\"lvl\":" + level + "}");
		var r = Scene.Banners(table, Dir);
		// The twist pref is set after the router is added but before any frame has run.
		if (twist != null) PlayerPrefs.SetString("twist", twist);
		Frames(10);
		// The router's banner list is private and static, so it is read by reflection for Wait to
		// tell when every row has loaded.
		var banners = (IList)typeof(BannerRouter).GetProperty("banners", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Wait(() => Sent.Length > 0 && Files.Length == 2 * rows.Length && banners.Count == rows.Length);
		return r;
	}

	[Fact]
	public void ConfigFetchedBannerShownReportedAndClicked()
	{
		Build(5, null, "a1");
		// The first report is code 1 with no checksum; showing the window sends 5 with ca1, not
		// within 9.9 s, and the click sends 3 with ca1 and opens the store link.
		Assert.Equal(new[] { "1|^" }, Sent);
		var w = GUIManager.Instance.OpenWindow<UISuperFriendly>();
		Assert.NotNull(w.bannerButton.GetComponentInChildren<RawImage>().texture);
		Assert.Equal("Game a", w.bannerButton.GetComponentInChildren<Text>().text);
		Assert.Equal("50", w.infoText.text);
		Frames(9.9f);
		Assert.Single(Sent);
		Wait(() => Sent.Length > 1);
		Assert.Equal("5|ca1^", Sent[1]);
		w.bannerButton.OnPointerClick(null);
		Wait(() => Sent.Length > 2);
		Assert.Equal("3|ca1^", Sent[2]);
		Assert.Equal(Link + "a", NativeDevice.OpenedUrls.Last());
		Assert.Empty(Errors);
	}

	[Fact]
	public void EventsBatchFor10sLevelAtOnceNoneFlushes()
	{
		var r = Build(4, null, "a1");
		// Only the later SHOWI, x, is kept in its batch; a LEVEL event sends its batch at once,
		// and deactivating the router sends the rest.
		BannerRouter.SetEvent(RouterEvent.SHOWI, "v");
		BannerRouter.SetEvent(RouterEvent.SHOWI, "x");
		Frames(5);
		BannerRouter.SetEvent(RouterEvent.SHOWB, "y");
		// Nothing is sent within 9.9 s of the last event.
		Frames(9.9f);
		Assert.Single(Sent);
		Wait(() => Sent.Length > 1);
		BannerRouter.SetEvent(RouterEvent.SHOWI, "z");
		BannerRouter.SetEvent(RouterEvent.LEVEL, "6");
		Wait(() => Sent.Length > 2);
		BannerRouter.SetEvent(RouterEvent.SHOWI, "w");
		r.gameObject.SetActive(false);
		Wait(() => Sent.Length > 3);
		Assert.Equal(new[] { "6|x^5|y^", "6|z^4|6^", "6|w^" }, Sent.Skip(1));
	}

	[Fact]
	public void NewConfigRedownloadsChangedDropsUnlistedAndAddsNew()
	{
		Build(5, null, "a1", "b1");
		Table("a2", "c1");
		var wide = (byte[])Png.Clone();
		// One byte of the art changes under the same name; the test expects the new banner's
		// texture to be 2 wide.
		wide[19] = 2;
		File.WriteAllBytes(Path.Combine(Dir, "a.png"), wide);
		// An event plus 10 s of frames makes the router read the new table: a is downloaded again
		// for its new checksum, b's files go and c's arrive.
		BannerRouter.SetEvent(RouterEvent.SHOWI);
		Frames(10);
		Wait(() => Files.Contains("1c") && Files.Contains("1a"));
		Assert.Equal(new[] { "1a", "1c", "2a", "2c" }, Files);
		Assert.Equal(2, BannerRouter.FindBanner("ca2").asTexture.width);
		// Excluding ca2 leaves cc1 as the only choice.
		Assert.Equal("cc1", BannerRouter.GetRandomBanner("ca2").check);
	}

	[Fact]
	public void PickByWeightAvoidingTheExcludedOne()
	{
		Build(5, null, "a3", "b1", "c2");
		// Seeded for repeatable counts: weights 3, 1 and 2 out of 6 give about 300, 100 and 200 of
		// 600 picks.
		UnityEngine.Random.InitState(1);
		var n = Enumerable.Range(0, 600).Select(_ => BannerRouter.GetRandomBanner().check).GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());
		Assert.InRange(n["ca3"], 250, 350);
		Assert.InRange(n["cb1"], 60, 140);
		Assert.InRange(n["cc2"], 150, 250);
		Assert.DoesNotContain("cb1", Enumerable.Range(0, 100).Select(_ => BannerRouter.GetRandomIcon("cb1").check));
	}

	[Fact]
	public void GamesInstalledWhenFirstSeenComeLastAndASingleBannerRepeats()
	{
		// With com.b installed before the router runs, the banner is ca1 even when ca1 is
		// excluded, while the icon pick excluding ca1 gives cb1.
		NativeDevice.InstalledPackages.Add("com.b");
		var r = Build(5, null, "a1", "b1");
		Assert.Equal("ca1", BannerRouter.GetRandomBanner().check);
		Assert.Equal("ca1", BannerRouter.GetRandomBanner("ca1").check);
		Assert.Equal("cb1", BannerRouter.GetRandomIcon("ca1").check);
		var second = Scene.Obj("Router2");
		second.AddComponent<BannerRouter>();
		second.SetActive(true);
		Host.Frame();
		// The second router is gone after one frame and the first stays instance.
		Assert.False(second);
		Assert.Same(r, BannerRouter.instance);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ClickedGameFoundInstalledAtFocusOrLoadIsRewardedOnce(bool atLoad)
	{
		Build(5, null, "a1");
		BannerRouter.ClickBanner(BannerRouter.GetRandomBanner());
		NativeDevice.InstalledPackages.Add("com.a");
		// FBAvailible is set only around Load, so the installed check runs at load; otherwise
		// resuming from pause runs it.
		Player.FBAvailible = atLoad;
		if (atLoad) player.Load(SavePath);
		else Host.Pause(false);
		Player.FBAvailible = false;
		Host.Pause(false); // checked again before the collect: a second dialog, which pays nothing more
		for (int i = 0; i < 2; i++)
		{
			Frames(1);
			var d = GUIManager.Instance.GetWindow<UIDialog>();
			d.Buttons.GetComponentsInChildren<UIDialogButton>()[0].Button.onClick.Invoke();
			// Both dialogs leave item 2 at 60, so the reward is paid once; each collect leaves the
			// promo window open.
			Assert.Equal(60, player.Items.ItemCount(2));
			var w = GUIManager.Instance.GetWindow<UISuperFriendly>();
			Assert.True(w.IsOpened);
			w.Close();
		}
		// A third resume opens nothing.
		Host.Pause(false);
		Frames(1);
		Assert.Empty(WindowBase.Opened);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(3, false, null)]
	[InlineData(4, false, "QuitWindow")]
	[InlineData(4, true, "UISuperFriendly")]
	public void TimerShowsPromoWindowFromLevel4(int level, bool fb, string window)
	{
		Build(level, null, "a1");
		Player.FBAvailible = fb;
		// 300 s in 0.5 s steps: level 3 opens nothing, level 4 opens QuitWindow without FB and
		// UISuperFriendly with it.
		Host.Run(300, 0.5f);
		Player.FBAvailible = false;
		Assert.Equal(window, WindowBase.Opened.SingleOrDefault()?.GetType().Name);
	}

	[Fact]
	public void HudIconFromLevel5OnlineRotatesReportsAndOpensGameOrStore()
	{
		NativeDevice.InstalledPackages.Add("com.b");
		Build(4, null, "a1", "b1");
		var text = UIMainInterface.MainInterface.GetComponentInChildren<BannerRouterButton>().GetComponentInChildren<Text>(true);
		// Reaching level 5 while offline leaves the icon text hidden.
		Frames(31);
		Application.internetReachability = NetworkReachability.NotReachable;
		player.LevelUp();
		Frames(31);
		Assert.False(text.gameObject.activeSelf);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Host.Pause(false);
		// Back online, the icon shows within 30.5 s and again after 38 more; each tap opens the
		// installed b by its android-app link or a by its store link.
		for (int i = 0; i < 2; i++)
		{
			Frames(i == 0 ? 30.5f : 38);
			Assert.True(text.gameObject.activeInHierarchy);
			Input.Tap(text.transform.position.x, text.transform.position.y);
			Frames(0.1f);
		}
		Assert.Equal(new[] { "android-app://com.b", Link + "a" }, NativeDevice.OpenedUrls.OrderBy(u => u));
		Wait(() => Sent.Length > 2);
		// The expected batch depends on the game shown last: a show, code 6, then 7 for the
		// installed b or 8 for a.
		Assert.Contains(text.text == "Game a" ? "6|cb1^7|cb1^" : "6|ca1^8|ca1^", Sent);
		var icon = text.GetComponentInParent<BannerRouterButton>();
		UnityEngine.Object.Destroy(icon.gameObject);
		Host.Frame();
		// Destroying the icon must also remove its handler from BannerRouter.Updated.
		Assert.DoesNotContain(BannerRouter.Updated?.GetInvocationList() ?? Array.Empty<Delegate>(), h => h.Target == icon);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void StateSavedInTwistIsRestoredWithLogin(bool filesCleared)
	{
		Build(5, null, "a1");
		var twist = PlayerPrefs.GetString("twist");
		Reset();
		NativeDevice.InstalledPackages.Add("com.a");
		if (filesCleared) Directory.Delete(Path.Combine(Dir, "twist"), true); // game a is found installed before its banner is loaded again
		Build(5, twist, "a1");
		// With the saved twist restored, the only report is code 1 again, and one frame later a
		// dialog is open whether or not the downloaded files were kept.
		Assert.Equal(new[] { "2|^" }, Sent);
		Host.Frame();
		Assert.True(GUIManager.Instance.GetWindow<UIDialog>().IsOpened);
		Assert.Empty(Errors);
	}
}

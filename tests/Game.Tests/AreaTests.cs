/*
 * Checks area unlocking through AreaManager: which taps open a purchase dialog or only a message,
 * how each controller sets price, wait and reward, and how opened areas are saved and loaded. Make
 * lays out five areas, swaps the manager's controller when asked and starts a player with the ads
 * setup; M[1] is the default area A, open from the start, and M[2] is B, which Make returns. Delta
 * compares the counts of items 1 to 7 around an action, so prices and rewards read as signed
 * changes. Tag, Lit and Progress find the price labels, the highlight and the unlock bar by their
 * place in the hierarchy.
 */
using System;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AreaTests : GameTest
{
	AreaManager M;
	Player P;

	/// A (default, 20 x 40), B and C (10 x 10) in a row along x, D and E (5 x 10) above B; the save (if given) is written and loaded.
	Area Make(string save, string ctrl = null)
	{
		// Each Vector4 is x min, z min, x max, z max, so D shares the edge x = 0 with A while C
		// and E touch no part of A.
		M = Scene.Areas(new Vector4(-20, -20, 0, 20), new Vector4(0, -5, 10, 5), new Vector4(10, -5, 20, 5), new Vector4(0, 5, 5, 15), new Vector4(5, 5, 10, 15));
		if (ctrl != null)
		{
			UnityEngine.Object.DestroyImmediate(M.CustomController);
			// The type is AreaInfoBy plus ctrl in the Game assembly; "Own" leaves no controller,
			// and its row charges and gives nothing and waits the area's own UnlockTime.
			M.CustomController = ctrl == "Own" ? null : (AreaInfoController)Scene.Add(M.gameObject, Type.GetType("AreaInfoBy" + ctrl + ", Game"));
		}
		P = Start(save == null ? null : "{" + save + "}", () => Scene.Ads());
		return M[2];
	}

	/// The items gained (+) and spent (-) by the action, as "id:delta" for those that changed.
	string Delta(Action act)
	{
		// For example, spending 200 of item 1 and 2 of item 5 gives "1:-200 5:-2"; unchanged items
		// are left out.
		var was = Enumerable.Range(1, 7).Select(Count).ToArray();
		act();
		return string.Join(" ", Enumerable.Range(1, 7).Where(i => Count(i) != was[i - 1]).Select(i => i + ":" + (Count(i) - was[i - 1])));
	}

	int Count(int id) => P.Items.ItemCount(id);
	string Open => string.Join(",", M.AllAreas.Where(a => a.Unlocked).Select(a => a.Index));
	/// <summary>
	/// The first active child of the highlight, or null when none is active.
	/// </summary>
	static Transform Lit => AreaHighlight.instance.transform.Cast<Transform>().FirstOrDefault(t => t.gameObject.activeSelf);
	/// <summary>
	/// Null once the unlock bar under ZoneProgress has no child.
	/// </summary>
	static Transform Progress => GameObject.Find("ZoneProgress").transform.Cast<Transform>().FirstOrDefault();
	Text Tag(int i) => M.transform.Find("borders/Area" + i + "tag/price")?.GetComponent<Text>();

	[Fact]
	public void TapPayWaitUnlock()
	{
		var b = Make("\"lvl\":5,\"items\":{\"c\":{\"1\":500,\"2\":20}}");
		var c = M[3];
		// Six seconds lets the rewarded video load, so the dialog's video button is interactable
		// below.
		Frames(6);
		var ev = "";
		Action<Area> u = a => ev += "u" + a.Index, t = a => ev += "t" + a.Index, e = a => ev += "e" + a.Index;
		Area.OnZoneUnlock += u;
		Area.OnTimerBegin += t;
		Area.OnTimerEnd += e;
		// C touches no open area, so the tap only shows a message, highlights B and brings B to
		// screen point 640, 360.
		Tap(c.Center);
		Assert.Equal("Open a neighbouring area first", SoaringText.instance.Text.text);
		Assert.Equal(b.Center, Lit.position);
		Assert.True(((Vector2)Camera.main.WorldToScreenPoint(b.Center) - new Vector2(640, 360)).magnitude < 1);
		Assert.Empty(WindowBase.Opened);

		Tap(b.Center);
		var d = Assert.IsType<UIDialog>(WindowBase.Opened.Single());
		var buttons = d.Buttons.GetComponentsInChildren<UIDialogButton>();
		Assert.Equal(new[] { "Watch a video", "Confirm" }, buttons.Select(x => x.Caption.text));
		Assert.Equal("200", Tag(3).text);
		Assert.True(buttons[0].Button.interactable);
		// The video pays one of item 5, which Confirm then spends with 200 of item 1 and 2 of item
		// 2: 500 becomes 300 and 20 becomes 18.
		buttons[0].Button.onClick.Invoke();
		Assert.Equal(1, Count(5));
		buttons[1].Button.onClick.Invoke();
		Assert.Equal(new[] { 300, 18, 0 }, new[] { Count(1), Count(2), Count(5) });
		Assert.Equal(18000, b.UnlockFinishTime - Mimenia.SDK.Tools.Clocks.time);
		Assert.Equal(b.Center, Progress.position);
		Assert.True(Progress.localScale == new Vector3(b.Size.x, 1, b.Size.z));
		// Once B is being unlocked, C's price rises from 200 to 220, the same rise PriceTimeReward
		// shows for B with C open.
		Assert.Equal("220", Tag(3).text);

		Tap(b.Center);
		Assert.IsType<UIProgressInterface>(WindowBase.Opened.Single());
		// 18000 s in 10 s steps runs the timer out; events come as timer begin, unlock, timer end,
		// and the reward of 20 item 1 takes 300 to 320.
		Host.Run(18000, 10);
		Area.OnZoneUnlock -= u;
		Area.OnTimerBegin -= t;
		Area.OnTimerEnd -= e;
		Assert.Empty(WindowBase.Opened);
		Assert.True(b.Unlocked);
		Assert.Equal("t2u2e2", ev);
		Assert.Equal(320, Count(1));
		// B's tag is removed and C's is shown, since C now borders an open area.
		Assert.Null(Tag(2));
		Assert.True(Tag(3).gameObject.activeSelf);
		Assert.Null(Progress);
		Assert.Empty(Errors);
	}

	[Fact]
	public void TapRules()
	{
		var b = Make("\"lvl\":2,\"items\":{\"c\":{\"1\":100,\"2\":20,\"5\":2}}");
		b.Level = 3;
		Tap(b.Center);
		Assert.Equal("Level 3 needed", SoaringText.instance.Text.text);
		Assert.Equal(b.Center, Lit.position);
		Assert.Empty(WindowBase.Opened);
		Tap(M[1].Center);
		Assert.Null(Lit);
		Tap(b.Center);
		M[5].Mode = Area.AreaMode.Blocker;
		Tap(M[5].Center);
		Assert.Null(Lit);
		b.Level = 2;
		// Called directly, DoUnlock returns false and starts no timer, while the dialog's Confirm
		// below goes through, taking all 100 of item 1, 5 of item 2 and both of item 5.
		Assert.False(b.DoUnlock());
		Assert.Equal(0, b.UnlockFinishTime);
		Tap(b.Center);
		var buttons = ((UIDialog)WindowBase.Opened.Single()).Buttons.GetComponentsInChildren<UIDialogButton>();
		// Without the six seconds of frames the first test waits, only Confirm is offered.
		Assert.Equal("Confirm", buttons.Single().Caption.text);
		buttons[0].Button.onClick.Invoke();
		Assert.Equal(new[] { 0, 15, 0 }, new[] { Count(1), Count(2), Count(5) });
		Tap(b.Center);
		var w = (UIProgressInterface)WindowBase.Opened.Single();
		// Speeding up finishes at once: B opens, 20 of item 1 arrive and the window closes.
		w.SpeedUpButton.onClick.Invoke();
		Assert.True(b.Unlocked);
		Assert.Equal(20, Count(1));
		Assert.Empty(WindowBase.Opened);
		Assert.Empty(Errors);
	}

	/// <summary>
	/// Each row gives controller, area index, areas already open, C's group mask, custom price and
	/// reward amount, UnlockTime, then the expected cost, UnlockTimeCashed and SpeedUp reward; with
	/// Size, B costs 200 of item 1 and 2 of item 5 and waits 18000, but 220 and 18360 once C is
	/// open in group 1, and group 2 for C restores 200 and 18000.
	/// </summary>
	[Theory]
	[InlineData("Size", 2, "", 1, 0, -1, "1:-200 5:-2", 18000, "1:20")]
	[InlineData("Size", 2, "3", 1, 0, -1, "1:-220 5:-2", 18360, "1:20")]
	[InlineData("Size", 2, "3", 2, 0, -1, "1:-200 5:-2", 18000, "1:20")]
	[InlineData("Size", 4, "", 1, 0, -1, "1:-100", 9000, "1:10")]
	[InlineData("Size", 2, "", 1, 7, 0, "1:-7", 0, "2:7")]
	[InlineData("Order", 2, "", 1, 0, -1, "1:-50", 60, "1:10")]
	[InlineData("Order", 2, "3", 1, 0, -1, "1:-150 5:-2", 600, "1:30")]
	[InlineData("Order", 2, "3,4,5", 1, 0, -1, "1:-400 6:-3", 3600, "2:1")]
	[InlineData("Order", 2, "", 1, 7, -1, "1:-7", 60, "2:7")]
	[InlineData("Own", 2, "", 1, 0, 5, "", 5, "")]
	public void PriceTimeReward(string ctrl, int index, string opened, uint group, int custom, int time, string price, int wait, string reward)
	{
		Make("\"items\":{\"c\":{\"1\":999,\"5\":9,\"6\":9}},\"zn\":{\"o\":[" + opened + "]}", ctrl);
		var a = M[index];
		if (custom > 0)
		{
			a.CustomPrice.Add(new Mimenia.SDK.Items.Item(1, custom));
			a.CustomReward.Add(new Mimenia.SDK.Items.Item(2, custom));
		}
		// UnlockTime -1 keeps the controller's wait, e.g. 60 for Order even with a custom price; 0
		// with Size gives 0, and 5 with Own gives 5.
		a.UnlockTime = time;
		M[3].GroupMask = group;
		// Order grows with the areas already open: none costs 50 and waits 60, one costs 150 plus
		// 2 of item 5 and waits 600, three cost 400 plus 3 of item 6 and wait 3600.
		Assert.Equal(price, Delta(() => a.DoUnlock()));
		Assert.Equal(wait, a.UnlockTimeCashed);
		Assert.Equal(reward, Delta(a.SpeedUp));
		Assert.True(a.Unlocked);
	}

	[Theory]
	[InlineData("{\"i\":2}", "1,2")]
	[InlineData("2", "1,2")]
	[InlineData("9", "1,3,4")]
	[InlineData("", "1")]
	[InlineData("{}", "1")]
	public void LoadForms(string entry, string open)
	{
		// B to E all start open, so the loaded entry must also close every area it does not name.
		Make("\"zn\":{\"o\":[2,3,4,5]}");
		// C and D get owner index 9, so the entry 9 opens just those two.
		M[3].OwnerIndex = M[4].OwnerIndex = 9;
		// An entry may be an object with i or a bare index; an empty list or an object without i
		// leaves only A open.
		File.WriteAllText(SavePath, "{\"zn\":{\"o\":[" + entry + "]}}");
		Scene.Load(SavePath);
		Assert.Equal(open, Open);
		Assert.Equal(open, string.Join(",", M.AreasUnlocked.Select(a => a.Index).OrderBy(i => i)));
		Assert.Empty(Errors);
	}

	[Fact]
	public void SaveAndReload()
	{
		var b = Make("\"items\":{\"c\":{\"1\":999,\"5\":9}}");
		b.DoUnlock();
		b.SpeedUp();
		M[3].DoUnlock();
		var t = M[3].UnlockFinishTime;
		Player.Save(true, false);
		// A finished area is saved by its index alone; one still unlocking adds its finish time t
		// and duration d, 18360 here because B is open.
		Assert.Equal("{\"o\":[{\"i\":2},{\"i\":3,\"t\":" + t + ",\"d\":18360}]}", JsonObject.FromJson(File.ReadAllText(SavePath))["zn"].ToString());
		Reset();
		// No save is written this time, yet B is open again and C's timer and bar come back from
		// the file saved above.
		Make(null);
		Assert.Equal("1,2", Open);
		Assert.Equal(t, M[3].UnlockFinishTime);
		Assert.Equal(M[3].Center, Progress.position);
		Assert.Empty(Errors);
	}

	[Fact]
	public void Tags()
	{
		Make("");
		var tags = new[] { 2, 3, 4, 5 }.Select(Tag).ToArray();
		// Prices match the Size rows: B and C are 10 x 10 and cost 200, D and E are 5 x 10 and
		// cost 100; only B and D border the open A, so only their tags are active.
		Assert.Equal("200 200 100 100", string.Join(" ", tags.Select(t => t.text)));
		Assert.Equal(new[] { true, false, true, false }, tags.Select(t => t.gameObject.activeSelf));
		for (int i = 0; i < 4; i++)
			Assert.Equal(M[i + 2].Center, tags[i].transform.parent.position);
		// A tag with no area yet (the prefab itself, shown) starts without a price.
		M[2].TagType.transform.parent.gameObject.SetActive(true);
		Frames(0.1f);
		Assert.Equal("", M[2].TagType.GetComponentInChildren<Text>().text);
		Assert.Empty(Errors);
	}
}

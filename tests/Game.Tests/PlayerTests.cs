/*
 * Checks that the player save round-trips every section, that date flags come from the saved day,
 * and that item changes and purchases raise their global events and write the save. Load places
 * two areas before starting, so area unlock state can be saved and restored. Each test starts from
 * JSON save data and reads the written save file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
	/// <summary>
	/// Whole days of the clock, in the same form as the saved day field.
	/// </summary>
	static long Today => Clocks.time / 86400;

	/// The player with two areas, loaded from the save (written from json first when given).
	Player Load(string json = null)
	{
		Scene.Areas(new Vector4(-8, -8, 0, 8), new Vector4(0, -8, 8, 8));
		return Start(json);
	}

	[Fact]
	public void SaveHoldsEverySectionAndLoadsBack()
	{
		void Check(Player p)
		{
			// Expected: level 3, 7 coins, 4 of item 5, no gems and a purchase count of 2 restored
			// from items.buy.
			Assert.Equal((3, 7, 4, 0, 2), (p.level, p.Items.ItemCount(1), p.Items.ItemCount(5), p.Items.ItemCount(2), BankBundles.BuySum));
			Assert.Equal((true, 1.5f, 30f), (AreaManager.instance[2].Unlocked, p.LifeTimeValue.CrudeLTV, SwipeDistance.GetDistance(2)));
		}
		Check(Load("{\"lvl\":3,\"day\":" + Today + ",\"items\":{\"c\":{\"1\":7,\"5\":4},\"buy\":2},\"zn\":{\"o\":[{\"i\":2}]},"
			+ "\"ltv\":{\"ltv\":1.5,\"gem\":4},\"fdst\":{\"d\":[{\"i\":2,\"v\":30}]}}"));
		Player.Save(true, false);
		var saved = JsonObject.FromJson(File.ReadAllText(SavePath));
		foreach (var key in "lvl day items ents boat board ctz zn ltv fdst".Split(' ')) Assert.True(saved.ContainsKey(key), key);
		// BuySum is set to zero here so the second check proves that the count comes back from the
		// save.
		Reset();
		BankBundles.BuySum = 0;
		Check(Load());
		Assert.Empty(Errors);
	}

	/// <summary>
	/// A saved day of today changes neither flag, yesterday sets both, and two days back changes
	/// the date without being daily; running past TillDaily sets both now-flags in every case.
	/// </summary>
	[Theory, InlineData(0, false, false), InlineData(1, true, true), InlineData(2, true, false)]
	public void DateFlagsFromTheSavedDay(int daysAgo, bool changed, bool daily)
	{
		var p = Load("{\"day\":" + (Today - daysAgo) + "}");
		Assert.Equal((changed, daily, false), (p.IsDateChanged, p.IsDaily, p.IsDateChangedNow));
		Host.Run(Clocks.TillDaily + 1, 60);
		Assert.Equal((true, true), (p.IsDateChangedNow, p.IsDaily));
	}

	[Fact]
	public void AddItemAndPurchase()
	{
		var p = Load();
		var got = new List<(Player, int, int, StatisticTag)>();
		VirtualGood bought = null;
		Action<Player, int, int, StatisticTag> itemsUpdated = (q, i, n, t) => got.Add((q, i, n, t));
		Action<VirtualGood> purchased = g => bought = g;
		PlayerItems.ItemsUpdatedEventGlobal += itemsUpdated;
		PlayerItems.OnGlobalPurchased += purchased;
		// The Override call with -30 raises exactly one ItemsUpdated event, reported as item 1
		// with count 30 and the Buy tag.
		p.Items.AddItem(1, -30, null, StatisticTag.Buy, ProcessMethod.Override);
		var offer = BankBundles.getByTag("offer_1");
		PlayerItems.Purchase(offer.tag);
		// An unknown tag logs one error naming it and grants nothing.
		PlayerItems.Purchase("no.such");
		PlayerItems.ItemsUpdatedEventGlobal -= itemsUpdated;
		PlayerItems.OnGlobalPurchased -= purchased;
		Assert.Equal((570, 560, 1), (p.Items.Coins.Count, p.Items.Gems.Count, BankBundles.BuySum));
		Assert.Equal(new[] { (p, 1, 30, StatisticTag.Buy) }, got);
		Assert.Same(offer, bought);
		// The purchase has already written the save, since the file holds the new coin count.
		Assert.Equal(570, JsonObject.FromJson(File.ReadAllText(SavePath)).Get<JsonObject>("items").Get<JsonObject>("c").Get<int>("1"));
		Assert.Contains("no.such", Assert.Single(Errors));
	}
}

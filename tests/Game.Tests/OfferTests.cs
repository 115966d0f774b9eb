/*
 * Exercises the special offer flow end to end. A level-up schedules an offer that opens its window
 * once no other window is open, shows bundle prices, a sale percent and a countdown on the HUD,
 * and is cleared by a purchase that writes a one-day cooldown into the save. Build loads a player
 * from JSON with the offer and store scene parts, optionally replacing the offer list. The last
 * test checks which listed offer is picked for a given purchase count and level.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class OfferTests : GameTest
{
	static UIMainInterface Hud => UIMainInterface.MainInterface;
	static UISuperOfferInterface Window => GUIManager.Instance.GetWindow<UISuperOfferInterface>();
	static string Text(Component w, string name) => w.transform.Find(name).GetComponent<Text>().text;
	static Button Button(Component w, string name) => w.transform.Find(name).GetComponent<Button>();

	Player Build(string data, List<OfferType> offers = null) => Start(data, () =>
	{
		var s = Scene.Offers();
		// The list is replaced after Scene.Offers creates the component and before the store is
		// set up, so the offer chosen by the time Build returns comes only from the given list.
		if (offers != null) s.offers = offers;
		Scene.Store();
	});

	[Fact]
	public void OfferAfterLevelUpShownOnHudAndBought()
	{
		var p = Build("{\"lvl\":2}");
		p.LevelUp();
		// No offer exists 24.5 after the level-up; the next Frames(1) step passes the delay and
		// opens the window.
		Frames(24.5f);
		Assert.Null(SpecialOffers.Offer);
		Frames(1);
		Assert.True(Window.IsOpened);
		// Each entry is an item id followed by its count text: 550 of item 2 and 500 of item 1.
		Assert.Equal(new[] { "2 550", "1 500" }, Window.GetComponentsInChildren<ItemPrefab>().Select(i => i.ItemId + " " + i.Count.text));
		Assert.Equal(BankBundles.getByTag("gems_2").price, Text(Window, "oldPrice"));
		Assert.Equal(BankBundles.getByTag("offer_1").price, Text(Window, "newPrice"));
		Assert.Equal("-50%", Text(Window, "salePercent"));
		Assert.Equal("2:00:00", Text(Window, "timeCountText"));
		Button(Window, "closeButton").onClick.Invoke();
		Frames(1);
		Assert.True(Hud.SpecialOfferButton.gameObject.activeSelf);
		Assert.Equal("-50%", Hud.OfferSale.text);
		// The countdown started at 2:00:00, so after the frames already run it reads 1:59 and some
		// seconds.
		Assert.StartsWith("1:59:", Hud.OfferTime.text);
		Hud.SpecialOfferButton.onClick.Invoke();
		// With Paying set, the buy completes: the window closes, the gems reach 560 and the HUD
		// button hides.
		StoreStandIn.Paying = true;
		Button(Window, "buyNowButton").onClick.Invoke();
		Assert.False(Window.IsOpened);
		Assert.Equal(560, p.Items.ItemCount(2));
		Assert.Null(SpecialOffers.Offer);
		Assert.False(Hud.SpecialOfferButton.gameObject.activeSelf);
		Player.Save(true, false);
		var offers = JsonObject.FromJson(File.ReadAllText(SavePath)).Get<JsonObject>("offers");
		// After the purchase the saved offers section holds a timeout one day (86400) past now and
		// no running-offer key ot.
		Assert.Equal(Clocks.time + 86400, offers.Get("to", 0L));
		Assert.False(offers.ContainsKey("ot"));
		Assert.Empty(Errors);
	}

	[Fact]
	public void OfferWaitsUntilNoWindowIsOpen()
	{
		var p = Build("{\"lvl\":2}");
		// An open dialog holds the offer back well past its delay; the offer appears only on the
		// second frame after the dialog closes.
		var d = UIDialog.Show("x");
		p.LevelUp();
		Frames(30);
		d.Close();
		Frames(1);
		Assert.Null(SpecialOffers.Offer);
		Frames(1);
		Assert.NotNull(SpecialOffers.Offer);
	}

	[Fact]
	public void SavedRunningOfferResumesAndEndsWithCooldown()
	{
		Build("{\"lvl\":3,\"offers\":{\"ot\":" + (Clocks.time + 100) + "}}");
		Frames(1);
		Assert.StartsWith("1:", Hud.OfferTime.text);
		Assert.True(Window.IsOpened);
		// Running past the saved end clears the offer and closes its window, then sets a one-day
		// cooldown; the range allows for the half-second steps.
		Host.Run(100, 0.5f);
		Assert.Null(SpecialOffers.Offer);
		Assert.False(Window.IsOpened);
		Assert.InRange(SpecialOffers.timeout - Clocks.time, 86399, 86400);
	}

	/// <summary>
	/// Each built offer sells offer_1 against gems_2 from the given level; with pays set, it
	/// applies only to players whose purchase count is between minPays and maxPays, both 1.
	/// </summary>
	static OfferType Offer(int sale, int level = 1, bool pays = false) =>
		new OfferType { myGoodTag = "offer_1", baseGoodTag = "gems_2", sale = sale, offerTime = 60, CheckPays = pays, minPays = 1, maxPays = 1, LevelStart = level };

	[Theory]
	[InlineData(0, 30)]
	[InlineData(1, 10)]
	[InlineData(2, 30)]
	public void FirstOfferPassingSpendRangeAndLevelStarts(int buys, int sale)
	{
		// At level 3 with 0 buys, sale 10 fails the pays range and sale 20 starts at level 4, so
		// 30 is picked; 1 buy lets the first offer pass; 2 buys fail it again, giving 30.
		Build("{\"lvl\":3,\"items\":{\"buy\":" + buys + "}}", new List<OfferType> { Offer(10, 1, true), Offer(20, 4), Offer(30) });
		Assert.Equal(sale, SpecialOffers.Offer.sale);
	}
}

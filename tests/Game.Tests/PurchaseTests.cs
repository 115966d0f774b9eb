/*
 * Tests in-app purchases through the store wrapper and the Facebook wrapper, receipt validation
 * through a Firebase function, and the lifetime value section. A purchase made before the store
 * exists fails with an error, a buy made before the controller is set waits for it, and goods are
 * granted only when the payment goes through. Receipts saved under ltv.iaps carry a status st that
 * validation moves off 0, and pending receipts are sent again on load, or on resume once the
 * device is online.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using Firebase.Functions;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : GameTest
{
	/// <summary>
	/// Reads the wrapper's private static controller by reflection so tests can clear it or alter
	/// its product list.
	/// </summary>
	static readonly FieldInfo Controller = typeof(IAPUnityWrapper).GetField("m_Controller", BindingFlags.NonPublic | BindingFlags.Static);
	static string Sku(string tag) => BankBundles.getByTag(tag).tag;

	Player Build(string data = "{\"lvl\":5}") => Start(data);

	static int Gems => Player.Current.Items.ItemCount(2);

	JsonObject Saved => JsonObject.FromJson(File.ReadAllText(SavePath)).Get<JsonObject>("ltv");

	/// Frames until the saved purchases are all checked.
	JsonObject Validated()
	{
		// Waits until the save exists, holds an iaps array, and no receipt in it still has status
		// 0; a missing array keeps the wait going.
		Wait(() => File.Exists(SavePath) && Saved?.Get<JsonArray>("iaps")?.Cast<JsonObject>().Any(x => x.Get("st", 0) == 0) == false);
		return Saved;
	}

	[Fact]
	public void StorePricesBundlesAndGrantsOnlyPaidPurchases()
	{
		Build();
		// Before Scene.Store the purchase only logs Store not initialized; that is the single
		// error this test expects.
		IAPWrapper.Purchase(Sku("gems_1"));
		Assert.Contains("Store not initialized", Assert.Single(Errors));
		Scene.Store();
		Host.Frame();
		Assert.Equal("0.99 USD", BankBundles.getByTag("gems_1").price);
		// Without Paying the purchase grants nothing and the gems stay at 10; with it, gems_1 adds
		// 100.
		IAPWrapper.Purchase(Sku("gems_1"));
		Assert.Equal(10, Gems);
		StoreStandIn.Paying = true;
		IAPWrapper.Purchase(Sku("gems_1"));
		Assert.Equal(110, Gems);
		// Only the paid purchase is recorded in the receipts, under its pack tag.
		var iap = (JsonObject)Player.Current.LifeTimeValue.Serialize().Get<JsonArray>("iaps").Single();
		Assert.Equal("gems_1", iap.Get("pack", ""));
		Assert.Single(Errors);
	}

	[Fact]
	public void BuyBeforeTheStoreIsReadyWaitsForIt()
	{
		Build();
		// With the controller cleared, Buy waits; the next frame completes it, taking the gems
		// from 10 to 560.
		Controller.SetValue(null, null);
		StoreStandIn.Paying = true;
		Scene.Store().Buy(Sku("gems_2"));
		Host.Frame();
		Assert.Equal(560, Gems);
	}

	[Fact]
	public void UnknownUnavailableAndStrangePricedProductsAreMarked()
	{
		Build();
		var store = Scene.Store();
		Host.Frame();
		var c = (IStoreController)Controller.GetValue(null);
		var all = c.products.all;
		// One product is made unavailable, one gets a 0.05 price, and an id with no bundle is
		// added, then initialization is rerun on the altered controller.
		all.First(x => x.definition.id == Sku("coins_1")).availableToPurchase = false;
		all.First(x => x.definition.id == Sku("gems_2")).metadata.localizedPrice = 0.05m;
		c.products.all = all.Append(new Product { definition = new ProductDefinition { id = "x" }, availableToPurchase = true }).ToArray();
		store.OnInitialized(c, (IExtensionProvider)c);
		var coins = BankBundles.getByTag("coins_1");
		Assert.False(coins.canPurchase);
		coins.canPurchase = true;
		Assert.Contains(Errors, e => e.StartsWith("Strange price"));
		Assert.Contains(Errors, e => e.StartsWith("Unknown bundle [x]"));
	}

	[Fact]
	public void FacebookGrantsOnlyPaidPurchasesAndConsumesTheToken()
	{
		Build();
		// The Facebook wrapper runs with this access token, and token tok later shows up in the
		// consume call.
		AccessToken.CurrentAccessToken = new AccessToken("tok", "u1");
		var go = Scene.Obj("FB");
		go.AddComponent<IAPFBWrapper>();
		go.SetActive(true);
		Host.Frame();
		IAPWrapper.Purchase(Sku("gems_1"));
		Assert.Equal(10, Gems);
		// An unpaid Facebook purchase grants nothing and logs one FB result error.
		Assert.Contains("FB result", Assert.Single(Errors));
		FacebookStandIn.Paying = true;
		IAPWrapper.Purchase(Sku("gems_1"));
		AccessToken.CurrentAccessToken = null;
		Assert.Equal(110, Gems);
		// The paid purchase ends with a POST to a consume path that carries the token.
		Assert.Matches("^POST /\\w+/consume\\?access_token=tok$", FacebookStandIn.ApiCalls.Last());
	}

	[Fact]
	public void RefusedReceiptEndsNotValidAndIsSaved()
	{
		Build();
		Scene.Store();
		Host.Frame();
		bool validated = false;
		// A refused receipt ends with status 2 and its receipt text r dropped; the player is
		// flagged as cheating with a crude LTV of 0, and the validated callback is never called.
		PlayerValue.OnPurchaseValidated = (a, b, c) => validated = true;
		StoreStandIn.Paying = true;
		IAPWrapper.Purchase(Sku("gems_1"));
		var iap = (JsonObject)Validated().Get<JsonArray>("iaps").Single();
		Assert.Equal(2, iap.Get("st", 0));
		Assert.False(iap.ContainsKey("r"));
		Assert.StartsWith("validate {", FirebaseFunctions.DefaultInstance.Calls.Last());
		var ltv = Player.Current.LifeTimeValue;
		Assert.True(ltv.isCheating);
		Assert.Equal(0, ltv.CrudeLTV);
		Assert.False(validated);
		PlayerValue.OnPurchaseValidated = null;
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void PendingReceiptsRetriedOnLoadOrResumeWhenOnline(bool online)
	{
		var calls = FirebaseFunctions.DefaultInstance.Calls;
		// A unique receipt lets its validate call be found among earlier calls; the save stores
		// only the text after the 9-character "validate " prefix.
		var r = "validate " + Guid.NewGuid().ToString("N");
		Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		Build("{\"lvl\":5,\"ltv\":{\"iaps\":[{\"r\":\"" + r.Substring(9) + "\",\"pack\":\"gems_1\"}]}}");
		// Online, the load sends the pending receipt; offline, neither the load nor a resume sends
		// it, and the resume after reachability returns does.
		bool atLoad = calls.Contains(r);
		Host.Pause(false);
		bool offline = !online && calls.Contains(r);
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Host.Pause(false);
		Assert.Equal(online, atLoad);
		Assert.False(offline);
		Assert.Contains(r, calls);
		Assert.Equal(2, ((JsonObject)Validated().Get<JsonArray>("iaps").Single()).Get("st", 0));
	}

	[Theory]
	[InlineData(1, 5)]
	[InlineData(2, 1)]
	public void LtvSectionAndSpendingPower(int status, int factor)
	{
		var p = Build("{\"lvl\":5,\"ltv\":{\"ltv\":1.5,\"iaps\":[{\"pack\":\"gems_1\",\"st\":" + status + "}]}}");
		var ltv = p.LifeTimeValue;
		// Expected spending power is 100 * 10 / 110 times the factor: about 9.09 for a refused
		// receipt and five times that (about 45.45) for status 1.
		Assert.Equal(100 * 10 / 110.0 * factor, ltv.spendingPower, 3);
		Give(p, 2, -30);
		Give(p, 1, -30);
		Give(p, 2, 50);
		Give(Scene.Player(), 2, -30);
		// Serialize keeps the loaded ltv of 1.5 and the receipt's status; the mixed gem and coin
		// changes, one of them on another player, leave gem at 40.
		var data = ltv.Serialize();
		Assert.Equal(40, data.Get("gem", 0));
		Assert.Equal(1.5f, data.Get("ltv", 0f));
		Assert.Equal(status, ((JsonObject)data.Get<JsonArray>("iaps").Single()).Get("st", 0));
	}
}

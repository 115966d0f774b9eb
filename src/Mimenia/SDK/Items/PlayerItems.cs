using System;
using System.Collections.Generic;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	/// A player's item counts (saved under "items"), and the store grants.
	public class PlayerItems
	{
		public static event Action<VirtualGood> OnGlobalPurchased;
		/// Player, item id, count spent, reason: raised when items are spent.
		public static event Action<Player, int, int, StatisticTag> ItemsUpdatedEventGlobal;

		readonly Player player;
		readonly Dictionary<int, int> counts = new Dictionary<int, int>();

		public PlayerItems(Player player)
		{
			this.player = player;
		}

		public Item Coins => Held(ItemDatabase.instance.coinsId);
		public Item Gems => Held(ItemDatabase.instance.bankCurrencyId);

		Item Held(int id) => new Item(id, ItemCount(id));

		public int ItemCount(int itemId) => counts.TryGetValue(itemId, out var c) ? c : 0;

		/// Credits the items (a negative count spends them); flyFrom and display are for the view.
		public void AddItem(int itemId, int count, GameObject flyFrom, StatisticTag tag, ProcessMethod method, DisplayType display = DisplayType.Normal)
		{
			counts[itemId] = ItemCount(itemId) + count;
			if (count < 0) ItemsUpdatedEventGlobal?.Invoke(player, itemId, -count, tag);
		}

		/// Grants the current player the bank bundle sold as this store product.
		public static void Purchase(string sku)
		{
			var good = BankBundles.getBySKU(sku);
			if (good == null)
			{
				Debug.LogError("Unknown bundle " + sku);
				return;
			}
			var items = Player.Current.Items;
			items.AddItem(good.id, good.amount, null, StatisticTag.Purchase, ProcessMethod.Override);
			foreach (var b in good.bonusItems)
				items.AddItem(b.id, b.Count, null, StatisticTag.Purchase, ProcessMethod.Override);
			BankBundles.BuySum++;
			OnGlobalPurchased?.Invoke(good);
			Player.Save(true, false);
		}

		public static void purchase(string sku) => Purchase(sku);

		public JsonObject Serialize()
		{
			var c = new JsonObject();
			foreach (var kv in counts) c[kv.Key.ToString()] = kv.Value;
			var data = new JsonObject { ["c"] = c };
			if (player.IsCurrent()) data["buy"] = BankBundles.BuySum;
			return data;
		}

		/// Null data is a new game: each item at its start count.
		public void Deserialize(JsonObject data)
		{
			counts.Clear();
			if (data == null)
			{
				foreach (var i in ItemDatabase.instance.Items)
					if (i.start > 0) counts[i.id] = i.start;
			}
			else
				foreach (var kv in data.Get("c", new JsonObject())) counts[int.Parse(kv.Key)] = kv.Value.Cast(0);
			if (player.IsCurrent()) BankBundles.BuySum = data.Get("buy", 0);
		}
	}
}

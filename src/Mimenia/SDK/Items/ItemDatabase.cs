using System.Collections.Generic;

namespace Mimenia.SDK.Items
{
	/// The items, from Resources/items.json, with the ids of the coins and of the premium (bank) currency.
	public class ItemDatabase : Database
	{
		static ItemDatabase db;

		public int coinsId, bankCurrencyId;

		public static ItemDatabase instance => db ? db : (db = Load<ItemDatabase, ItemData>("items"));

		public new ItemData this[int id] => base[id] as ItemData;

		public ItemData bankCurrency => this[bankCurrencyId];

		public List<ItemData> Items => entries.ConvertAll(e => (ItemData)e);
	}
}

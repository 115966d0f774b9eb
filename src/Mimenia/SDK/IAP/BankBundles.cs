using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
	public enum bankPromoIcons { NONE, BEST, HIT, HOT, NEW }

	/// The bank's goods (store products), from Resources/bank.json.
	public static class BankBundles
	{
		static List<VirtualGood> goods;

		/// How many purchases the current player has made.
		public static int BuySum;

		static List<VirtualGood> Goods => goods ?? (goods = JsonUtility.FromJson<Bank>(Resources.Load<TextAsset>("bank").text).goods);

		/// By store product id (VirtualGood.tag), or null.
		public static VirtualGood getBySKU(string sku) => Goods.Find(g => g.tag == sku);

		/// By the raw _tag, or null.
		public static VirtualGood getByTag(string t) => Goods.Find(g => g._tag == t);

		/// Every store product id.
		public static IEnumerable<string> assets() => Goods.ConvertAll(g => g.tag);

		[Serializable]
		class Bank
		{
			public List<VirtualGood> goods;
		}
	}

	/// A time-limited discounted good; the goods are named by their _tag.
	[Serializable]
	public class OfferType
	{
		public string myGoodTag, baseGoodTag;
		/// Percent off the base good.
		public int sale;
		public long Cooldown, offerTime;
		public bool CheckPays;
		public int minPays, maxPays, LevelStart;

		public VirtualGood myGood => BankBundles.getByTag(myGoodTag);
		/// The undiscounted good it is compared with.
		public VirtualGood baseGood => BankBundles.getByTag(baseGoodTag);
	}
}

using System;
using ML.Engine.Utility;
using UnityEngine;

namespace Mimenia.SDK.Items
{
	public enum ItemCategory { Currency, Resource, Product }

	public enum ProcessMethod { Override, Craft }

	public enum DisplayType { Normal, Drop }

	/// A count of one item.
	[Serializable]
	public class Item
	{
		public int id;
		[SerializeField] int count;

		Item() { }

		public Item(int id, int count)
		{
			this.id = id;
			this.count = count;
		}

		public int Count => count;
		public ItemData Data => ItemDatabase.instance[id];
		public ItemCategory Category => Data.category;
	}

	/// An item whose count is a formula.
	[Serializable]
	public class ItemDynamic
	{
		public int id;
		public Expression count = new Expression("1");

		public Item AsItem(params Expression.Arg[] args) => new Item(id, (int)count.Evaluate(args));
	}

	/// How long a producer (an entity name; empty for any) takes to make an item.
	[Serializable]
	public class Recipe
	{
		public string producer;
		public int Time;
	}
}

using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

/// An item of the item database.
public class ItemData : DatabaseEntry
{
	public ItemCategory category;
	public bool plantable;
	/// How many a new game starts with.
	public int start;
	public Sprite icon;
	public List<Recipe> recipes = new List<Recipe>();

	/// The recipe for this producer (matched by its entity's name), else the first.
	public Recipe GetRecipe(EntityBase producer)
	{
		var n = producer && producer.EntityData ? producer.EntityData.name : null;
		return recipes.Find(r => r.producer == n) ?? recipes.Get();
	}
}

/*
 * Serializable bonus item with a percent chance. The stored chance is kept raw and clamped to
 * 0–100 only when read.
 */
using System;
using UnityEngine;
using Mimenia.SDK.Items;

[Serializable]
public class AncientBonus
{
	[SerializeField] public Item bonusItem;
	[SerializeField] private int chance;
	[HideInInspector] public bool isExplorerBonus;

	public int Chance
	{
		get
		{
			// For example, a stored 150 reads as 100 and a stored -5 reads as 0.
			if (chance < 0) return 0;
			if (chance > 100) return 100;
			return chance;
		}
	}

	public AncientBonus(Item bonusItem, int currentChance)
	{
		this.bonusItem = bonusItem;
		this.chance = currentChance;
		this.isExplorerBonus = false;
	}

	public AncientBonus(Item bonusItem, int currentChance, bool isExplorerBonus)
	{
		this.bonusItem = bonusItem;
		this.chance = currentChance;
		this.isExplorerBonus = isExplorerBonus;
	}

	/// <summary>
	/// Builds the item from id and count; isExplorerBonus keeps its default of false.
	/// </summary>
	public AncientBonus(int id, int count, int chance)
	{
		this.bonusItem = new Item(id, count);
		this.chance = chance;
	}
}

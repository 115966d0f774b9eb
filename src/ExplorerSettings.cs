/*
 * Serializable explorer settings: a customer mob, icon, item category, tag, added chance and
 * level.
 */
using System;
using UnityEngine;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

[Serializable]
public class ExplorerSettings
{
	[DatabaseEntryFilter("Customer")]
	public EntityData Mob;
	public Sprite IconSprite;
	public ItemCategory Category;
	public string Tag;
	public int AddedChance;
	public int Level;
}

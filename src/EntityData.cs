using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>An entity entry: the class it makes ("entity", a full name), its components (class names), category, settings; prefab and icon are set by the scene.</summary>
public class EntityData : DatabaseEntry
{
	public string entity = "EntityDefault";
	public List<string> components = new List<string>();
	public EntityCategory Category;
	public int level, lives;
	public List<Stat> filter = new List<Stat>();
	public List<EntityBuildData> shopPacks = new List<EntityBuildData>();
	public List<Item> rewards = new List<Item>();
	public GameObject prefab;
	public Sprite icon;
	List<ScriptableObject> parts;
	List<object> settings;

	public int GetMinLevel() => level;

	public override List<ScriptableObject> ComponentList()
	{
		if (parts == null)
		{
			parts = new List<ScriptableObject>();
			foreach (var c in components) parts.Add(CreateInstance(System.Type.GetType("Mimenia.SDK.Entities." + c)));
		}
		return parts;
	}

	internal List<object> Settings
	{
		get
		{
			if (settings != null) return settings;
			settings = new List<object>();
			foreach (EntityComponent c in ComponentList())
			{
				var s = c.CreateSettings(this);
				if (s != null) settings.Add(s);
			}
			return settings;
		}
	}
}

using System.Collections.Generic;
using Mimenia.SDK.Quests;
using UnityEngine;

/// A database of entries looked up by id, loaded from Resources/<name>.json {"entries":[{...}], ...}.
public class Database : ScriptableObject
{
	protected List<DatabaseEntry> entries = new List<DatabaseEntry>();

	/// The entry with this id, or null.
	public DatabaseEntry this[int id] => entries.Find(e => e.id == id);

	public virtual string GetCategory(byte index) => index.ToString();

	/// Other fields of the file fill the database; each entry fills a new TEntry.
	public static TDb Load<TDb, TEntry>(string resource) where TDb : Database where TEntry : DatabaseEntry
	{
		var db = CreateInstance<TDb>();
		db.name = resource;
		var text = Resources.Load<TextAsset>(resource).text;
		JsonUtility.FromJsonOverwrite(text, db);
		foreach (JsonObject e in JsonObject.FromJson(text).Get<JsonArray>("entries"))
		{
			var entry = CreateInstance<TEntry>();
			JsonUtility.FromJsonOverwrite(e.ToJson(), entry);
			entry.name = e.Get("name", typeof(TEntry).Name);
			db.entries.Add(entry);
		}
		return db;
	}
}

public enum EntryTypes { Entry, Unit }

/// One database entry.
public class DatabaseEntry : ScriptableObject
{
	public int id;
	[SerializeField] byte categoryId;

	public virtual EntryTypes Type => EntryTypes.Entry;

	/// The component assets the entry is built from.
	public virtual List<ScriptableObject> ComponentList() => new List<ScriptableObject>();

	public virtual string GetCategoryKey() => categoryId.ToString();

	public virtual byte GetCategoryID() => categoryId;

	public virtual void SetCategory(byte id) => categoryId = id;
}

/// The unit and task databases, loaded on first use.
public static class DataManager
{
	static UnitDatabase u;
	static TaskDatabase t;

	public static UnitDatabase units => u ? u : (u = Database.Load<UnitDatabase, UnitData>("units"));

	public static TaskDatabase tasks => t ? t : (t = Database.Load<TaskDatabase, TaskData>("tasks"));

	/// Applies the inspector values of o's class (Resources/Inspector/<class>.json), if there are any.
	public static void ApplyInspector(Object o)
	{
		var json = Resources.Load<TextAsset>("Inspector/" + o.GetType().Name);
		if (json != null) JsonUtility.FromJsonOverwrite(json.text, o);
	}
}

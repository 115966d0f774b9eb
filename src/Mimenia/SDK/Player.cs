using System;
using System.Collections.Generic;
using System.IO;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK
{
	/// A player: level, items, entities, quests and the save sections, kept in one JSON save file.
	public class Player : MonoBehaviour
	{
		/// The local player.
		public static Player Current { get; set; }
		/// The player whose farm is shown.
		public static Player Active { get; set; }
		/// Player, new game (nothing was saved).
		public static event Action<Player, bool> OnLoaded;
		public static event Action<Player, bool> OnAfterLoaded;
		public static event Action<Player> OnLevelUp;
		/// Facebook is available.
		public static bool FBAvailible;

		public int level = 1;
		long lastDay, loadDay;
		bool dirty;

		public bool Loaded { get; private set; }
		public string SavePath { get; private set; }
		public PlayerItems Items { get; private set; }
		public PlayerEntities Entities { get; private set; }
		public QuestManagerBoat BoatQuests { get; private set; }
		public BoardQuestManager BoardQuests { get; private set; }
		public CitizenQuestManager CitizenQuests { get; private set; }
		public PlayerValue LifeTimeValue => GetComponentInChildren<PlayerValue>(true);

		static long Today => Clocks.time / 86400;

		/// The day changed since the last session.
		public bool IsDateChanged => lastDay != loadDay;

		/// The day changed during this session and was not saved yet.
		public bool IsDateChangedNow => Today != loadDay;

		/// The streak goes on: the last session (or, once the day changed in play, this one) was the day before.
		public bool IsDaily => IsDateChangedNow ? Today == loadDay + 1 : loadDay == lastDay + 1;

		void Awake()
		{
			if (!Current) Current = this;
			if (!Active) Active = this;
			Items = new PlayerItems(this);
			Entities = new PlayerEntities(this);
			BoatQuests = new QuestManagerBoat(this);
			BoardQuests = new BoardQuestManager(this);
			CitizenQuests = new CitizenQuestManager(this);
		}

		void OnDestroy()
		{
			if (ReferenceEquals(Current, this)) Current = null;
			if (ReferenceEquals(Active, this)) Active = null;
		}

		public bool IsCurrent() => this == Current;

		public void LevelUp()
		{
			level++;
			OnLevelUp?.Invoke(this);
		}

		/// Reads the save at savePath (none: a new game), then raises OnLoaded and OnAfterLoaded.
		public void Load(string savePath)
		{
			SavePath = savePath;
			var data = File.Exists(savePath) ? JsonObject.FromJson(File.ReadAllText(savePath)) : null;
			Deserialize(data);
			Loaded = true;
			OnLoaded?.Invoke(this, data == null);
			OnAfterLoaded?.Invoke(this, data == null);
		}

		/// Saves the loaded current player to its file: at once when forced, else at the end of the frame. flushPrefs saves PlayerPrefs too.
		public static void Save(bool force, bool flushPrefs)
		{
			var p = Current;
			if (!p || !p.Loaded) return;
			if (force) p.Write();
			else p.dirty = true;
			if (flushPrefs) PlayerPrefs.Save();
		}

		void LateUpdate()
		{
			if (dirty) Write();
		}

		/// The game is saved when it goes to the background (the last chance a mobile game gets).
		void OnApplicationPause(bool pause)
		{
			if (pause && IsCurrent()) Save(true, true);
		}

		void Write()
		{
			dirty = false;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(SavePath)));
			File.WriteAllText(SavePath, Serialize().ToJson());
		}

		public JsonObject Serialize()
		{
			var d = new JsonObject { ["lvl"] = level, ["day"] = Today };
			Put(d, "items", Items.Serialize());
			Put(d, "ents", Entities.Serialize());
			Put(d, "boat", BoatQuests.Serialize());
			Put(d, "board", BoardQuests.Serialize());
			Put(d, "ctz", CitizenQuests.Serialize());
			foreach (var s in GetComponentsInChildren<PlayerStored>(true)) Put(d, s.Key, s.Serialize());
			PlayerData.Save(this, d);
			// The day change is saved: the day it changed to is the reference from now on.
			loadDay = Today;
			return d;
		}

		/// Null data is a new game.
		public void Deserialize(JsonObject data)
		{
			level = data.Get("lvl", 1);
			loadDay = Today;
			lastDay = data.Get("day", loadDay);
			Items.Deserialize(data.Get<JsonObject>("items"));
			CitizenQuests.Deserialize(data.Get<JsonObject>("ctz"));
			Entities.Deserialize(data.Get<JsonObject>("ents"));
			BoatQuests.Deserialize(data.Get<JsonObject>("boat"));
			BoardQuests.Deserialize(data.Get<JsonObject>("board"));
			foreach (var s in GetComponentsInChildren<PlayerStored>(true)) s.Deserialize(data.Get<JsonObject>(s.Key));
			PlayerData.Load(this, data);
		}

		internal static void Put(JsonObject d, string key, object v)
		{
			if (v != null) d[key] = v;
		}
	}

	/// A section of the player save on the Player's object or a child, saved under the subclass's NameShort const.
	public abstract class PlayerStored : MonoBehaviour
	{
		public Player Player => GetComponentInParent<Player>();

		internal string Key => (string)GetType().GetField("NameShort").GetValue(null);

		/// Null: nothing to save.
		public abstract JsonObject Serialize();

		/// Gets null when nothing was saved.
		public abstract void Deserialize(JsonObject data);
	}

	/// Named sections of the player save; a key subscribed again is replaced.
	public static class PlayerData
	{
		static readonly Dictionary<string, (Func<Player, object> save, Action<Player, object> load)> sections = new Dictionary<string, (Func<Player, object>, Action<Player, object>)>();

		/// save may return null (nothing saved); load gets null when the key is missing.
		public static void SerializationSubscribe<T>(string key, Func<Player, T> save, Action<Player, T> load) =>
			sections[key] = (p => save(p), (p, v) => load(p, v.Cast<T>(default)));

		internal static void Save(Player p, JsonObject d)
		{
			foreach (var s in sections) Player.Put(d, s.Key, s.Value.save(p));
		}

		internal static void Load(Player p, JsonObject d)
		{
			foreach (var s in sections) s.Value.load(p, d.Get<object>(s.Key));
		}
	}
}

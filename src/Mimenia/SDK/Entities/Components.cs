using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public enum EntityCategory { Default, Factory, Customer, Ancient }

	/// <summary>The entities, from Resources/entities.json.</summary>
	public class EntityDatabase : Database
	{
		static EntityDatabase db;
		public static EntityDatabase instance => db ? db : (db = Load<EntityDatabase, EntityData>("entities"));
		public new EntityData this[int id] => base[id] as EntityData;
	}

	/// <summary>A pack an entity is built from; Parent is the building it belongs to.</summary>
	[Serializable]
	public class EntityBuildData
	{
		public int parent;
		public EntityData Parent => EntityDatabase.instance[parent];
	}

	/// <summary>A named number: a unit's stat per level, or an entity entry's filter value.</summary>
	[Serializable]
	public class Stat
	{
		public string name;
		public float value;
	}

	/// <summary>A part of an entry's ComponentList: it makes each entity's data, or the entry's settings.</summary>
	public abstract class EntityComponent : ScriptableObject
	{
		internal virtual object CreateData(EntityBase e) => null;
		internal virtual object CreateSettings(EntityData d) => null;
	}

	public class ComponentJobQueue : EntityComponent
	{
		internal override object CreateData(EntityBase e) => new ComponentJobQueueData(e);
	}

	public class ComponentAnimator : EntityComponent
	{
		internal override object CreateData(EntityBase e) => new ComponentAnimatorData();
	}

	public class ComponentMapObject : EntityComponent
	{
		internal override object CreateData(EntityBase e) => new ComponentMapObjectData(e);
	}

	public class ComponentFilter : EntityComponent
	{
		internal override object CreateSettings(EntityData d) => new ComponentFilterSettings(d);
	}

	/// <summary>The entry's filter values; "Task" names the task the entity hands out.</summary>
	public class ComponentFilterSettings
	{
		readonly EntityData data;

		public ComponentFilterSettings(EntityData d)
		{
			data = d;
		}

		public T GetValue<T>() where T : class
		{
			int task = FilterValues.GetValue(data, "Task", -1);
			return (task < 0 ? null : new FilterDatabaseLocalData { Entry = DataManager.tasks[task] }) as T;
		}
	}

	public class FilterDatabaseLocalData
	{
		public DatabaseEntry Entry;
	}

	public static class FilterValues
	{
		public static int GetValue(EntityData e, string key, int fallback)
		{
			var s = e.filter.Find(f => f.name == key);
			return s != null ? (int)s.value : fallback;
		}
	}

	/// <summary>Work that ends at endingTime (Clocks.time); ID is the item it makes, -1 for none.</summary>
	public class EntityJob
	{
		public int ID, count;
		public long length, endingTime;
		public ItemData AsItem => ID < 0 ? null : ItemDatabase.instance[ID];
	}

	/// <summary>Items waiting to be claimed; ID is the item's id.</summary>
	public class EntityDrop
	{
		public ItemData AsItem { get; }
		public int Count { get; internal set; }
		public int ID => AsItem.id;

		public EntityDrop(ItemData item, int count)
		{
			AsItem = item;
			Count = count;
		}
	}

	/// <summary>Jobs run one after another (the entity is PRODUCE meanwhile, NONE after); a finished job leaves its drop for the player to claim, or adds to a waiting drop of its item.</summary>
	public class ComponentJobQueueData
	{
		readonly EntityBase owner;
		readonly List<EntityJob> jobs = new List<EntityJob>();
		List<EntityDrop> drops = new List<EntityDrop>();
		long seen;

		public event Action<ComponentJobQueueData, EntityDrop> OnDropClaimed;
		public event Action<ComponentJobQueueData> OnDropsClaimed;
		public event Action<ComponentJobQueueData, EntityJob> OnProduceFinish, OnProduceUpdate;

		public ComponentJobQueueData(EntityBase e)
		{
			owner = e;
		}

		public EntityJob GetCurrentJob() => jobs.Get();
		public EntityDrop[] GetDrop() => drops.ToArray();
		public bool GotJob() => jobs.Count > 0;
		public bool GotDrop() => drops.Count > 0;
		public void SetDrop(List<EntityDrop> d) => drops = new List<EntityDrop>(d);
		public void ClearDrop() => drops.Clear();

		public void AddJob(long seconds) => AddJob(-1, 0, seconds);

		public void AddJob(int itemId, int count, long seconds)
		{
			jobs.Add(new EntityJob { ID = itemId, count = count, length = seconds });
			if (jobs.Count == 1) Begin();
		}

		void Begin()
		{
			jobs[0].endingTime = Clocks.time + jobs[0].length;
			owner.StateChange(EntityState.PRODUCE);
		}

		/// <summary>Once per game second: progress, or the end of the current job.</summary>
		internal void Update()
		{
			if (jobs.Count == 0 || seen == Clocks.time) return;
			seen = Clocks.time;
			var j = jobs[0];
			if (j.endingTime > seen)
			{
				OnProduceUpdate?.Invoke(this, j);
				return;
			}
			jobs.RemoveAt(0);
			var waiting = drops.Find(d => d.ID == j.ID);
			if (waiting != null) waiting.Count += j.count;
			else if (j.AsItem != null) drops.Add(new EntityDrop(j.AsItem, j.count));
			if (jobs.Count > 0) Begin();
			else owner.StateChange(EntityState.NONE);
			OnProduceFinish?.Invoke(this, j);
		}

		public bool ClaimDrop(EntityDrop d) => Claim(d, null, DisplayType.Drop, true);

		/// <summary>False when there is nothing to claim; each: raise OnDropClaimed per drop.</summary>
		public bool ClaimDropAll(bool each, GameObject flyFrom, DisplayType display)
		{
			if (drops.Count == 0) return false;
			foreach (var d in drops.ToArray()) Claim(d, flyFrom, display, each);
			return true;
		}

		bool Claim(EntityDrop d, GameObject from, DisplayType display, bool each)
		{
			if (!drops.Remove(d)) return false;
			owner.Player.Items.AddItem(d.ID, d.Count, from ? from : owner.ViewGameObject, StatisticTag.DailyBonus, ProcessMethod.Craft, display);
			if (each) OnDropClaimed?.Invoke(this, d);
			if (drops.Count == 0) OnDropsClaimed?.Invoke(this);
			return true;
		}

		internal void Save(JsonObject o)
		{
			var a = new JsonArray();
			foreach (var j in jobs) a.Add(new JsonArray { j.ID, j.count, j.length, j.endingTime });
			o["j"] = a;
			a = new JsonArray();
			foreach (var d in drops) a.Add(new JsonArray { d.ID, d.Count });
			o["dr"] = a;
		}

		internal void Load(JsonObject o)
		{
			jobs.Clear();
			drops.Clear();
			foreach (JsonArray j in o.Get("j", new JsonArray()))
				jobs.Add(new EntityJob { ID = j[0].Cast(0), count = j[1].Cast(0), length = j[2].Cast(0L), endingTime = j[3].Cast(0L) });
			foreach (JsonArray d in o.Get("dr", new JsonArray())) drops.Add(new EntityDrop(ItemDatabase.instance[d[0].Cast(0)], d[1].Cast(0)));
		}
	}

	/// <summary>Plays the view's Animator; bools set before the view exists apply when it shows.</summary>
	public class ComponentAnimatorData
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		Animator animator;

		internal void Bind(GameObject view) => animator = view.GetComponentInChildren<Animator>(true) ?? view.AddComponent<Animator>();

		internal void Apply()
		{
			foreach (var b in bools) animator.SetBool(b.Key, b.Value);
		}

		public float AnimationLength => animator ? animator.GetCurrentAnimatorStateInfo(0).length : 0;

		public void SwitchToState(string s)
		{
			if (animator) animator.Play(s);
		}

		public void SetBool(string n, bool v)
		{
			bools[n] = v;
			if (animator) animator.SetBool(n, v);
		}

		public void SetTrigger(string n)
		{
			if (animator) animator.SetTrigger(n);
		}
	}

	/// <summary>The view on the map: clickable as the owner of the highest priority says; a tap selects it (OnSelectFirst may take the tap instead), a tap on the selected one is OnSelectSecond.</summary>
	public class ComponentMapObjectData
	{
		public static ComponentMapObjectData Selected { get; private set; }

		readonly EntityBase owner;
		readonly Dictionary<EntityBase, (bool on, int priority)> clickable = new Dictionary<EntityBase, (bool, int)>();

		public bool IsDraggable { get; set; } = true;
		public bool IsDynamic { get; set; }
		public bool FocusOnTap { get; set; } = true;
		public MapObject mapObject { get; private set; }
		public Vector3 MapSize => mapObject ? mapObject.MapSize : Vector3.one;

		/// <summary>The argument is FocusOnTap.</summary>
		public event Func<bool, bool> OnSelectFirst;
		public event Action<bool> OnSelectSecond;

		static ComponentMapObjectData()
		{
			GameCamera.OnEmptyClick += () => Selected = null;
		}

		public ComponentMapObjectData(EntityBase e)
		{
			owner = e;
		}

		public bool IsClickable
		{
			get
			{
				var r = (on: true, priority: int.MinValue);
				foreach (var c in clickable.Values) if (c.priority >= r.priority) r = c;
				return r.on;
			}
		}

		public void IsClickableSet(EntityBase by, bool v, int priority) => clickable[by] = (v, priority);

		public void IsClickableReset(EntityBase by) => clickable.Remove(by);

		internal void Bind(GameObject view)
		{
			mapObject = view.GetComponent<MapObject>() ?? view.AddComponent<MapObject>();
			if (!view.GetComponent<Collider>()) view.AddComponent<BoxCollider>();
		}

		internal void Tap()
		{
			if (!IsClickable) return;
			if (Selected == this)
			{
				OnSelectSecond?.Invoke(FocusOnTap);
				return;
			}
			Selected = OnSelectFirst != null && OnSelectFirst(FocusOnTap) ? null : this;
			if (Selected == this && FocusOnTap && GameCamera.instance) GameCamera.instance.Show(owner.ViewObjectWorldPosition, null);
		}
	}
}

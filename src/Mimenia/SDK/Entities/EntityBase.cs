using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public enum EntityState { NONE, IDLE, PRODUCE, UPGRADE, Active }

	/// <summary>A thing on a player's map: its entry, component data, state, save and the view made from the entry's prefab.</summary>
	public class EntityBase : ScriptableObject
	{
		readonly List<object> data = new List<object>();
		EntityState state;
		Vector3 position;

		public Player Player { get; private set; }
		public EntityData EntityData { get; private set; }
		public ushort ID { get; private set; }
		/// <summary>Placed by the scene rather than made in play; it is kept when a save is loaded.</summary>
		public bool IsDefault { get; private set; }
		public bool IsInitializing { get; internal set; }
		public EntityView ViewObject { get; private set; }
		public Transform BubbleNode { get; private set; }
		public MonoBehaviour Controller => Player;
		public GameObject ViewGameObject => ViewObject ? ViewObject.gameObject : null;
		public Transform ViewObjectTransform => ViewObject ? ViewObject.transform : null;
		public Vector3 ViewObjectWorldPosition => ViewObject ? ViewObject.transform.position : position;
		public Vector3 ViewObjectPosition { set { position = value; if (ViewObject) ViewObject.transform.position = value; } }

		public EntityState CurrentEntityState
		{
			get => state;
			protected set
			{
				state = OnStateChanged(value);
				OnAfterStateChanged(state);
			}
		}

		public void StateChange(EntityState s) => CurrentEntityState = s;

		internal void Setup(Player p, EntityData d, ushort id, Vector3 pos, bool isDefault)
		{
			Player = p;
			EntityData = d;
			ID = id;
			position = pos;
			IsDefault = isDefault;
			name = d.name;
			foreach (EntityComponent c in d.ComponentList())
			{
				var x = c.CreateData(this);
				if (x != null) data.Add(x);
			}
		}

		internal void Initialize()
		{
			IsInitializing = true;
			Init();
		}

		protected virtual void Init() { }

		public T GetData<T>() where T : class => data.First<T>(null);

		public T GetSettings<T>() where T : class => EntityData.Settings.First<T>(null);

		/// <summary>Makes the view once (the prefab may be inactive): named after the entry, with an EntityView and a "BubbleNode" child that hides with the UI.</summary>
		public void ViewObjectCreate()
		{
			if (ViewObject) return;
			var go = ViewObjectInstantiate(EntityData);
			if (!go) return;
			go.SetActive(false);
			go.name = EntityData.name;
			go.transform.position = position;
			ViewObject = go.GetComponent<EntityView>() ?? go.AddComponent<EntityView>();
			ViewObject.Entity = this;
			GetData<ComponentAnimatorData>()?.Bind(go);
			var map = GetData<ComponentMapObjectData>();
			map?.Bind(go);
			BubbleNode = go.transform.Find("BubbleNode");
			if (!BubbleNode)
			{
				BubbleNode = new GameObject("BubbleNode").transform;
				BubbleNode.SetParent(go.transform, false);
				BubbleNode.localPosition = Vector3.up * (map != null ? map.MapSize.y : 1);
			}
			BubbleNode.GetBubbleNodeMono();
			go.SetActive(true);
		}

		protected virtual GameObject ViewObjectInstantiate(EntityData e) => e.prefab ? Instantiate(e.prefab) : new GameObject();

		internal void ViewEnabled()
		{
			GetData<ComponentAnimatorData>()?.Apply();
			OnViewEnable();
		}

		internal void ViewDisabled() => OnViewDisable();

		/// <summary>Shows the current state on the new view.</summary>
		protected virtual void OnViewEnable() => state = OnStateChanged(state);

		protected virtual void OnViewDisable() { }

		protected virtual EntityState OnStateChanged(EntityState s) => s;

		protected virtual void OnAfterStateChanged(EntityState s) { }

		public virtual void Destroy(bool isClearing = false, bool removeViewObject = true)
		{
			Player.Entities.Remove(this);
			if (!removeViewObject || !ViewObject) return;
			UnityEngine.Object.Destroy(ViewObject.gameObject);
			ViewObject = null;
		}

		public virtual JsonObject Serialize()
		{
			var p = ViewObjectWorldPosition;
			var o = new JsonObject { { "eId", ID }, { "d", EntityData.id }, { "s", (int)state }, { "x", p.x }, { "y", p.y }, { "z", p.z } };
			GetData<ComponentJobQueueData>()?.Save(o);
			return o;
		}

		public virtual void Deserialize(JsonObject d)
		{
			state = (EntityState)d.Get("s", (int)state);
			ViewObjectPosition = new Vector3(d.Get("x", position.x), d.Get("y", position.y), d.Get("z", position.z));
			GetData<ComponentJobQueueData>()?.Load(d);
		}
	}

	/// <summary>On an entity's view: tells the entity when the view is enabled or disabled.</summary>
	public class EntityView : MonoBehaviour
	{
		public EntityBase Entity { get; internal set; }

		void OnEnable()
		{
			if (Entity) Entity.ViewEnabled();
		}

		void OnDisable()
		{
			if (Entity) Entity.ViewDisabled();
		}
	}

	/// <summary>A player's entities (Player.Entities): made from the entity database, found, ticked each frame and saved under "l".</summary>
	public class PlayerEntities
	{
		readonly Player player;
		readonly List<EntityBase> list = new List<EntityBase>();
		bool loaded;
		Coroutine loop;

		public PlayerEntities(Player p)
		{
			player = p;
		}

		public List<T> GetEntities<T>() where T : EntityBase
		{
			var r = new List<T>();
			foreach (var e in list) if (e is T t) r.Add(t);
			return r;
		}

		public EntityBase GetEntity(string name) => list.Find(e => e.EntityData.name == name);

		public EntityBase GetEntity(EntityData d) => list.Find(e => e.EntityData == d);

		public EntityBase GetEntity(Predicate<EntityBase> m) => list.Find(m);

		public EntityBase GetEntityByID(ushort id) => list.Find(e => e.ID == id);

		/// <summary>Default entities are the scene's own (made before the save loads, in a fixed order); views show once the player is loaded.</summary>
		public EntityBase Create(EntityData data, Vector3 position, bool isDefault = false)
		{
			ushort id = 1;
			foreach (var e in list) if (e.ID >= id) id = (ushort)(e.ID + 1);
			return Spawn(data, position, isDefault, id, null);
		}

		/// <summary>The class the entry names gets Inspector/&lt;class&gt;.json, then Init and its data (made before the load: both at the load, once the level is known).</summary>
		EntityBase Spawn(EntityData data, Vector3 position, bool isDefault, ushort id, JsonObject save)
		{
			var t = Type.GetType(data.entity);
			var e = (EntityBase)ScriptableObject.CreateInstance(t);
			DataManager.ApplyInspector(e);
			list.Add(e);
			e.Setup(player, data, id, position, isDefault);
			if (save != null || loaded)
			{
				e.Initialize();
				e.Deserialize(save ?? new JsonObject());
			}
			e.IsInitializing = false;
			if (loaded) e.ViewObjectCreate();
			if (loop == null) loop = player.StartCoroutine(Tick());
			return e;
		}

		internal void Remove(EntityBase e) => list.Remove(e);

		IEnumerator Tick()
		{
			while (true)
			{
				foreach (var e in list.ToArray()) e.GetData<ComponentJobQueueData>()?.Update();
				yield return null;
			}
		}

		public JsonObject Serialize()
		{
			var a = new JsonArray();
			foreach (var e in list)
			{
				var o = e.Serialize();
				if (o != null) a.Add(o);
			}
			return new JsonObject { { "l", a } };
		}

		/// <summary>Entities made in play are replaced by the saved ones; a default one takes the data saved under its id (none: empty data).</summary>
		public void Deserialize(JsonObject data)
		{
			foreach (var e in list.ToArray()) if (!e.IsDefault) e.Destroy(true);
			var saved = new Dictionary<ushort, JsonObject>();
			foreach (JsonObject o in data.Get("l", new JsonArray())) saved[o.Get<ushort>("eId")] = o;
			foreach (var e in list.ToArray())
			{
				if (loaded) e.IsInitializing = true;
				else e.Initialize();
				e.Deserialize(saved.GetOrDefault(e.ID) ?? new JsonObject());
				e.IsInitializing = false;
				saved.Remove(e.ID);
			}
			foreach (var o in saved.Values)
			{
				var d = EntityDatabase.instance[o.Get("d", -1)];
				if (d != null) Spawn(d, Vector3.zero, false, o.Get<ushort>("eId"), o);
			}
			loaded = true;
			foreach (var e in list.ToArray()) e.ViewObjectCreate();
		}
	}
}

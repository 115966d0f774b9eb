using System;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

namespace Mimenia.SDK.Entities
{
	/// <summary>A walking character with a Unit on its view that holds a citizen quest (saved as its id under "q").</summary>
	public abstract class EntityNPC : EntityBase
	{
		public static Action<EntityNPC> OnNPCCreate, OnNPCDestroy, onGlobalArrived;
		public Action<EntityNPC> onArrived;
		public Action<EntityNPC, Quest> onQuestRemind;
		public Quest Quest { get; set; }
		public bool isMoving;
		public ComponentMapObjectData map;
		public Unit unit;

		/// <summary>Holds a quest and has arrived to give it.</summary>
		public virtual bool IsWaitingForQuest => Quest != null && !isMoving;

		protected override void Init()
		{
			map = GetData<ComponentMapObjectData>();
			OnNPCCreate.Execute(this);
		}

		protected override void OnViewEnable()
		{
			unit = ViewGameObject.GetComponent<Unit>() ?? ViewGameObject.AddComponent<Unit>();
			unit.InitManual();
			unit.onStop = OnStop;
			base.OnViewEnable();
		}

		/// <summary>The player hands over what the quest asks and gets its reward.</summary>
		public virtual bool TryCompleteQuest()
		{
			if (!IsWaitingForQuest || !Player.CitizenQuests.complete(Quest)) return false;
			CompleteQuest();
			return true;
		}

		protected virtual void CompleteQuest() => Quest = null;

		public void TryRejectQuest()
		{
			if (Quest == null) return;
			Player.CitizenQuests.forceReject(Quest);
			Quest = null;
			isMoving = false;
		}

		/// <summary>Sends it to give its quest (instant: it is there at once); false when it cannot go.</summary>
		public abstract bool TrySendToQuest(bool instant);

		protected abstract void OnStop(Unit u);

		protected virtual void StartMoving()
		{
			if (unit) unit.enabled = true;
		}

		public override void Destroy(bool isClearing = false, bool removeViewObject = true)
		{
			OnNPCDestroy.Execute(this);
			base.Destroy(isClearing, removeViewObject);
		}

		public override JsonObject Serialize()
		{
			var o = base.Serialize();
			if (Quest != null) o["q"] = Quest.id;
			return o;
		}

		public override void Deserialize(JsonObject d)
		{
			base.Deserialize(d);
			Quest = Player.CitizenQuests.Get(d.Get("q", 0));
		}
	}

	/// <summary>Cleared in Lives steps (a tap is one step); at none left a default one (kept for its save) loses its view, one made in play goes.</summary>
	public class EntityCollectable : EntityBase
	{
		protected ComponentAnimatorData anims;
		public int Lives { get; protected set; }
		public int LivesMax => EntityData.lives;

		protected override void Init()
		{
			anims = GetData<ComponentAnimatorData>();
			Lives = LivesMax;
			var map = GetData<ComponentMapObjectData>();
			if (map != null) map.OnSelectFirst += _ => TryCollect();
		}

		public bool TryCollect()
		{
			if (Lives <= 0) return false;
			CollectLivesChange();
			if (Lives > 0) return true;
			if (IsDefault) UnityEngine.Object.Destroy(ViewGameObject);
			else Destroy();
			return true;
		}

		protected virtual void CollectLivesChange() => Lives--;

		protected override UnityEngine.GameObject ViewObjectInstantiate(EntityData e) => Lives > 0 ? base.ViewObjectInstantiate(e) : null;

		public override JsonObject Serialize()
		{
			var o = base.Serialize();
			o["lv"] = Lives;
			return o;
		}

		public override void Deserialize(JsonObject d)
		{
			base.Deserialize(d);
			Lives = d.Get("lv", Lives);
		}
	}

	/// <summary>A producer whose jobs and drops show as bubbles: the static events tell FactoryBubbleCreator.</summary>
	public class EntityCrafter : EntityBase
	{
		public static event Action<EntityCrafter> OnReady, OnIdle, OnCollect, OnStart;
		public ComponentJobQueueData jobs;

		protected override void Init()
		{
			jobs = GetData<ComponentJobQueueData>();
			jobs.OnProduceFinish += (_, _) => OnReady?.Invoke(this);
		}

		/// <summary>Queues count of the item for its recipe's time.</summary>
		public void StartJob(ItemData item, int count)
		{
			jobs.AddJob(item.id, count, item.GetRecipe(this).Time);
			OnStart?.Invoke(this);
		}

		public bool TryCollect(EntityDrop d)
		{
			if (!jobs.ClaimDrop(d)) return false;
			OnCollect?.Invoke(this);
			CheckIdle();
			return true;
		}

		protected override void OnViewEnable()
		{
			base.OnViewEnable();
			if (jobs.GotDrop()) OnReady?.Invoke(this);
			else CheckIdle();
		}

		void CheckIdle()
		{
			if (!jobs.GotJob() && !jobs.GotDrop()) OnIdle?.Invoke(this);
		}
	}
}

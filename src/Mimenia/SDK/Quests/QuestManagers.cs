using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using ML.Engine.Utility;
using Random = UnityEngine.Random;

namespace Mimenia.SDK.Quests
{
	/// A quest made from a task: the items asked, delivered one by one, and the reward.
	public class Quest
	{
		public int id;
		public List<Item> Needs = new List<Item>(), Rewards = new List<Item>();
		/// <summary>Bit i is set once Needs[i] is delivered.</summary>
		public int loaded;

		public bool done => loaded == (1 << Needs.Count) - 1;
	}

	/// The active quests of one category, made from the task templates, and their save.
	public abstract class QuestManager
	{
		protected readonly Player player;
		public int appearLevel;
		readonly QuestType type;
		readonly int slots;
		int lastId;
		protected readonly List<Quest> quests = new List<Quest>();

		protected QuestManager(Player player, QuestType type, int appearLevel, int slots)
		{
			this.player = player;
			this.type = type;
			this.appearLevel = appearLevel;
			this.slots = slots;
		}

		public bool IsUnlocked => player.level >= appearLevel;

		/// <summary>The player holds every item the quest asks for.</summary>
		public bool Holds(Quest q) => q.Needs.TrueForAll(n => player.Items.ItemCount(n.id) >= n.Count);

		/// <summary>While unlocked, new quests are made until `slots` of them are not done.</summary>
		public List<Quest> ActiveQuests
		{
			get
			{
				var pool = slots > 0 && IsUnlocked ? TaskDatabase.instance.GetByCategory(type) : new List<DatabaseEntry>();
				for (int n = slots - quests.FindAll(q => !q.done).Count; n > 0 && pool.Count > 0; n--)
				{
					quests.Add(Generate((TaskData)pool[Random.Range(0, pool.Count)]));
				}
				return quests;
			}
		}

		/// <summary>Sizes the order and its reward with the formulas of the task's category; items
		/// carry no price or experience, so P and E keep their defaults.</summary>
		protected Quest Generate(TaskData task)
		{
			var s = TaskDatabase.instance.Settings.Find(c => c.Category == task.Category) ?? new TaskDatabase.CategorySettings();
			double L = player.level, R = Random.value, P = 10, E = 10;
			double PF = s.TaskPrice.Evaluate(A("R", R), A("L", L)), SF = s.TaskSize.Evaluate(A("L", L), A("R", R));
			var q = new Quest { id = ++lastId };
			Pick(task.Needs, s.TaskPositionsMax.Evaluate(A("L", L), A("R", R)), SF, q.Needs, S => s.TaskItemCount.Evaluate(
				A("l", 1), A("S", S), A("P", P), A("E", E), A("R", R), A("SF", SF), A("L", L), A("PF", PF), A("r", Random.value)));
			double RS = s.RewardSize.Evaluate(A("R", R), A("L", L));
			Pick(task.RewardList.Items, s.RewardPositionsMax.Evaluate(A("L", L), A("R", R)), RS, q.Rewards, S => s.RewardItemCount.Evaluate(
				A("L", L), A("l", 1), A("S", S), A("SF", RS), A("P", P), A("PF", PF), A("E", E), A("R", R)));
			foreach (var c in s.CurrencyRewards)
			{
				double sum = 0;
				foreach (var n in q.Needs)
				{
					sum += c.PriceFormula.Evaluate(A("L", L), A("l", 1), A("P", P), A("E", E), A("C", n.Count));
				}
				q.Rewards.Add(new Item(c.Type.id, (int)Math.Round(sum)));
			}
			return q;
		}

		/// <summary>Adds up to max distinct items of ids, each counted at its share of size.</summary>
		static void Pick(List<int> ids, double max, double size, List<Item> list, Func<double, double> count)
		{
			var pool = new List<int>(ids);
			int n = Math.Min(pool.Count, Math.Max(1, (int)Math.Round(max)));
			for (int i = 0; i < n; i++)
			{
				int k = Random.Range(0, pool.Count);
				list.Add(new Item(pool[k], Math.Max(1, (int)Math.Round(count(size / n)))));
				pool.RemoveAt(k);
			}
		}

		static Expression.Arg A(string name, double value) => new Expression.Arg(name, value);

		protected void Give(List<Item> items)
		{
			foreach (var i in items)
			{
				player.Items.AddItem(i.id, i.Count, null, StatisticTag.BankQuest, ProcessMethod.Override);
			}
		}

		/// <summary>Takes position i from the player's items (what there is of it) and marks it delivered.</summary>
		protected void Deliver(Quest q, int i)
		{
			var n = q.Needs[i];
			if ((q.loaded >> i & 1) == 0)
			{
				player.Items.AddItem(n.id, -Math.Min(n.Count, player.Items.ItemCount(n.id)), null, StatisticTag.BankQuest, ProcessMethod.Override);
				q.loaded |= 1 << i;
			}
		}

		public virtual JsonObject Serialize()
		{
			var list = new JsonArray();
			foreach (var q in quests)
			{
				list.Add(new JsonObject { { "id", q.id }, { "l", q.loaded }, { "n", Pack(q.Needs) }, { "r", Pack(q.Rewards) } });
			}
			return new JsonObject { { "q", list }, { "id", lastId } };
		}

		public virtual void Deserialize(JsonObject data)
		{
			quests.Clear();
			lastId = data.Get("id", 0);
			foreach (JsonObject o in data.Get("q", new JsonArray()))
			{
				quests.Add(new Quest { id = o.Get("id", 0), loaded = o.Get("l", 0), Needs = Unpack(o, "n"), Rewards = Unpack(o, "r") });
			}
		}

		protected static JsonArray Pack(List<Item> items)
		{
			var a = new JsonArray();
			foreach (var i in items)
			{
				a.Add(i.id);
				a.Add(i.Count);
			}
			return a;
		}

		protected static List<Item> Unpack(JsonObject o, string key)
		{
			var a = o.Get(key, new JsonArray());
			var l = new List<Item>();
			for (int i = 0; i + 1 < a.Count; i += 2)
			{
				l.Add(new Item(Convert.ToInt32(a[i]), Convert.ToInt32(a[i + 1])));
			}
			return l;
		}
	}

	/// The boat's quests: cargo is loaded position by position; a loaded boat departs, and its
	/// rewards wait in BonusList until they are collected after its return.
	public class QuestManagerBoat : QuestManager
	{
		public event Action OnGotReward, onFullLoad;
		public List<Item> BonusList = new List<Item>();
		const int TravelTime = 600;
		long returnAt;

		/// <summary>Seconds until the boat is due back; 0 when it is not away.</summary>
		public long ReturnTime => Math.Max(0, returnAt - Clocks.time);

		public QuestManagerBoat(Player player) : base(player, QuestType.Boat, 1, 1) { }

		public bool HaveCompleteQuest => quests.Exists(q => q.done);

		public bool HaveAvaliableBonus() => BonusList.Count > 0;

		/// <summary>Ends the trip now: the boat is due back at once.</summary>
		public void SpeedUp() => returnAt = Math.Min(returnAt, Clocks.time);

		/// <summary>False when position i is loaded already or the player lacks its items.</summary>
		public bool LoadCargo(Quest q, int i)
		{
			if ((q.loaded >> i & 1) == 1 || player.Items.ItemCount(q.Needs[i].id) < q.Needs[i].Count)
			{
				return false;
			}
			Deliver(q, i);
			if (q.done)
			{
				onFullLoad?.Invoke();
			}
			return true;
		}

		/// <summary>Sends the loaded quests away: their rewards wait in BonusList, and the boat is due back after TravelTime.</summary>
		public bool Depart()
		{
			if (ReturnTime > 0 || !HaveCompleteQuest)
			{
				return false;
			}
			foreach (var q in quests.FindAll(q => q.done))
			{
				BonusList.AddRange(q.Rewards);
				quests.Remove(q);
			}
			returnAt = Clocks.time + TravelTime;
			return true;
		}

		public void CollectBonus()
		{
			Give(BonusList);
			BonusList.Clear();
			OnGotReward?.Invoke();
		}

		public override JsonObject Serialize()
		{
			var o = base.Serialize();
			o["ret"] = returnAt;
			o["b"] = Pack(BonusList);
			return o;
		}

		public override void Deserialize(JsonObject data)
		{
			base.Deserialize(data);
			returnAt = data.Get("ret", 0L);
			BonusList = Unpack(data, "b");
		}
	}

	/// The board orders that the airplane carries: a completed order pays out when the transport arrives.
	public class BoardQuestManager : QuestManager
	{
		public BoardQuestManager(Player player) : base(player, QuestType.Board, 2, 3) { }

		/// <summary>Takes the items the order asks for from the player's storage.</summary>
		public void complete(Quest order)
		{
			for (int i = 0; i < order.Needs.Count; i++)
			{
				Deliver(order, i);
			}
		}

		public void OnTransportArrive()
		{
			foreach (var q in quests.FindAll(q => q.done))
			{
				Give(q.Rewards);
				quests.Remove(q);
			}
		}
	}

	/// The customers' quests, each made on demand from the customer's task.
	public class CitizenQuestManager : QuestManager
	{
		public CitizenQuestManager(Player player) : base(player, QuestType.Citizen, 0, 0) { }

		public Quest GenerateQuest(TaskData generator)
		{
			var q = Generate(generator);
			quests.Add(q);
			return q;
		}

		public Quest Get(int id) => quests.Find(q => q.id == id);

		/// <summary>Hands the asked items over and pays the reward; false when the player lacks them.</summary>
		public bool complete(Quest q)
		{
			if (!Holds(q))
			{
				return false;
			}
			for (int i = 0; i < q.Needs.Count; i++)
			{
				Deliver(q, i);
			}
			Give(q.Rewards);
			quests.Remove(q);
			return true;
		}

		public void forceReject(Quest q)
		{
			quests.Remove(q);
		}
	}
}

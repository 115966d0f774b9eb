using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>Gives customers their paths and the quest positions: MaxCustomers (by the player's level) hold a quest at once. Customers of a gone player are destroyed on Awake.</summary>
public class CustomerSpawner : MonoBehaviour
{
	public static CustomerSpawner Instance { get; private set; }
	/// <summary>Raised with the new MaxCustomers when the pool grows or shrinks.</summary>
	public static event Action<int> OnQuestPoolChanged;

	[SerializeField] int questPoolCooldown = 10;
	[SerializeField] int[] customersByLevel = { 1 };
	[SerializeField] UnitPath questPath = new UnitPath(), walkPath = new UnitPath();
	readonly List<EntityCustomer> taken = new List<EntityCustomer>();
	byte max;

	public static int QuestPoolCooldown => Instance ? Instance.questPoolCooldown : 0;
	public static byte MaxCustomers => Instance ? Instance.max : (byte)0;

	void Awake()
	{
		Instance = this;
		foreach (var c in EntityCustomer.Customers.ToArray())
			if (c.Player) Created(c);
			else c.Destroy(true);
	}

	void OnEnable()
	{
		EntityNPC.OnNPCCreate += Created;
		Player.OnLevelUp += LevelUp;
		LevelUp(Player.Current);
	}

	void OnDisable()
	{
		EntityNPC.OnNPCCreate -= Created;
		Player.OnLevelUp -= LevelUp;
	}

	void Created(EntityNPC npc) => (npc as EntityCustomer)?.SetPath(questPath, walkPath);

	void LevelUp(Player p)
	{
		var n = (byte)customersByLevel.GetClamped(p ? p.level - 1 : 0);
		if (n == max) return;
		max = n;
		OnQuestPoolChanged?.Invoke(n);
	}

	public static bool IsActive(EntityCustomer c) => Instance && Instance.taken.Contains(c);

	/// <summary>keep: one holding a position may keep it even when the pool is full.</summary>
	public static bool CanTakePosition(EntityCustomer c, bool keep = false) =>
		Instance && (keep && Instance.taken.Contains(c) || Instance.taken.Count < MaxCustomers);

	public static void TakePosition(EntityCustomer c, bool keep = false)
	{
		if (Instance && !Instance.taken.Contains(c)) Instance.taken.Add(c);
	}

	public static void FreePosition(EntityCustomer c)
	{
		if (Instance) Instance.taken.Remove(c);
	}
}

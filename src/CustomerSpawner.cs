using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>Gives customers their paths (those made before it too) and the quest positions: MaxCustomers (by the player's level) hold a quest at once.</summary>
public class CustomerSpawner : MonoBehaviour
{
	public static CustomerSpawner Instance { get; private set; }
	/// <summary>Raised with the new MaxCustomers when the pool grows or shrinks.</summary>
	public static event Action<int> OnQuestPoolChanged;

	[SerializeField] int questPoolCooldown = 10;
	[SerializeField] int[] customersByLevel = { 1 };
	[SerializeField] UnitPath questPath = new UnitPath(), walkPath = new UnitPath();
	readonly List<EntityCustomer> taken = new List<EntityCustomer>();

	public static int QuestPoolCooldown => Instance ? Instance.questPoolCooldown : 0;
	/// <summary>For the current player's level, so a loaded level counts before the customers load.</summary>
	public static byte MaxCustomers => Instance && Player.Current ? Instance.Max(Player.Current.level) : (byte)0;

	void Awake()
	{
		Instance = this;
		foreach (var c in EntityCustomer.Customers) Created(c);
	}

	void OnEnable()
	{
		EntityNPC.OnNPCCreate += Created;
		Player.OnLevelUp += LevelUp;
	}

	void OnDisable()
	{
		EntityNPC.OnNPCCreate -= Created;
		Player.OnLevelUp -= LevelUp;
	}

	void Created(EntityNPC npc) => (npc as EntityCustomer)?.SetPath(questPath, walkPath);

	byte Max(int level) => (byte)customersByLevel.GetClamped(level - 1);

	void LevelUp(Player p)
	{
		if (Max(p.level) != Max(p.level - 1)) OnQuestPoolChanged?.Invoke(Max(p.level));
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

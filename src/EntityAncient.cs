/*
 * Runs research on an ancient building through its job queue. StartResearch queues one timed job,
 * the queue's finish event calls Researched, which rolls the rewards into the drop list, and the
 * research in progress is saved under "r".
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Random = UnityEngine.Random;

/// <summary>An ancient building: it researches a mob for its "ResearchTime" (seconds), then each reward drops at its "Chance" (percent).</summary>
public class EntityAncient : EntityBase
{
	public static event Action<EntityBase> OnEntityResearched;
	public Research Research { get; private set; }
	ComponentJobQueueData jobs;

	public bool HaveRewards => EntityData.rewards.Count > 0;

	protected override void Init()
	{
		jobs = GetData<ComponentJobQueueData>();
		// Init must run before StartResearch, because jobs is only assigned here.
		jobs.OnProduceFinish += (_, _) => Researched();
	}

	public bool StartResearch(EntityData mob)
	{
		// While the queue reports a job, a new research is refused and false is returned.
		if (jobs.GotJob()) return false;
		Research = new Research(this, mob);
		jobs.AddJob(FilterValues.GetValue(EntityData, "ResearchTime", 60));
		return true;
	}

	void Researched()
	{
		var drops = new List<EntityDrop>(jobs.GetDrop());
		// Random.Range with ints never returns 100, so a Chance of 100 always drops and 0 never
		// does. With a Chance of 30, rolls 0 to 29 drop.
		foreach (var r in EntityData.rewards)
			if (Random.Range(0, 100) < FilterValues.GetValue(EntityData, "Chance", 100)) drops.Add(new EntityDrop(r.Data, r.Count));
		jobs.SetDrop(drops);
		Research = null;
		OnEntityResearched?.Invoke(this);
	}

	public override JsonObject Serialize()
	{
		var o = base.Serialize();
		if (Research != null) o["r"] = Research.Serialize();
		return o;
	}

	public override void Deserialize(JsonObject d)
	{
		base.Deserialize(d);
		var r = d.Get<JsonObject>("r");
		// Without an "r" key, Research is set to null, so no research from before the load
		// lingers.
		Research = r != null ? new Research(Player, r) : null;
	}
}

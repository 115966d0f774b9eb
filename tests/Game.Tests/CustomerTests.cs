/*
 * Takes customers from a spawner through their quest cycle: appearing at a level, walking to a
 * quest point, completing or losing a quest, and waiting out a cooldown that survives a reload.
 * Customers builds the spawner and one or two customers, and Complete gives the player every need
 * before completing.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;

public class CustomerTests : GameTest
{
	EntityCustomer c, c2;
	void Customers(bool two = false)
	{
		Scene.Spawner();
		c = Scene.Customer(new Vector3(-3, 0, -2));
		if (two) c2 = Scene.Customer(new Vector3(3, 0, -2));
	}

	static void Complete(Player p, EntityCustomer c)
	{
		foreach (var n in c.Quest.Needs) Give(p, n.id, n.Count);
		Assert.True(c.TryCompleteQuest());
	}

	[Fact]
	public void ShowsWithAPuffTakesAQuestAndCompletesIt()
	{
		// This is shared database data, so the finally block puts the show level back to 1 even
		// when an assertion fails. At 2 the customer has no view until LevelUp.
		var show = EntityDatabase.instance[1].filter.Find(f => f.name == "ShowLevel");
		show.value = 2;
		try
		{
			var p = Start("{}", () => Customers());
			Assert.Equal(new[] { c }, EntityCustomer.Customers);
			Assert.Null(c.ViewObject);
			int arrived = 0;
			c.onArrived = _ => arrived++;
			p.LevelUp();
			Assert.NotNull(GameObject.Find("Puff"));
			Assert.True(arrived > 0 && c.IsWaitingForQuest);
			Assert.Equal(4, c.ViewObjectWorldPosition.z, 0.6f);
			Assert.All(c.Quest.Needs, n => Assert.Contains(n.id, new[] { 3, 4 }));
			int coins = p.Items.Coins.Count;
			c.ViewGameObject.GetComponentInChildren<Animator>().SetStateLength("Happy", 2);
			Complete(p, c);
			Assert.True(p.Items.Coins.Count > coins);
			Assert.False(CustomerSpawner.IsActive(c));
			// The cooldown ends 15 s after completion, so the quest is still gone after 14 s and
			// back after 25 s.
			Assert.Equal(Clocks.time + 15, c.NextTimer);
			Frames(0.1f);
			Assert.True(Anim(c, "Happy"));
			Frames(14);
			Assert.Null(c.Quest);
			Frames(11);
			Assert.NotNull(c.Quest);
			Assert.Equal(4, c.ViewObjectWorldPosition.z, 0.6f);
			c.Destroy();
			Assert.Empty(EntityCustomer.Customers);
			Assert.Empty(Errors);
		}
		finally { show.value = 1; }
	}

	[Theory, InlineData(false), InlineData(true)]
	public void WalksToItsQuestOrArrivesAtOnceOnAQuestPoint(bool onPoint)
	{
		var p = Start("{}", () => Customers());
		// Placed on the quest point at (2, 0, 4), the customer arrives at LevelUp without walking.
		if (onPoint) c.ViewObjectPosition = new Vector3(2, 0, 4);
		int arrived = 0;
		c.onArrived = _ => arrived++;
		p.LevelUp();
		Assert.Equal(onPoint, arrived > 0);
		Assert.Equal(!onPoint, c.isMoving);
		Frames(10);
		Assert.True(arrived > 0 && c.IsWaitingForQuest);
		Assert.Empty(Errors);
	}

	[Fact]
	public void KeepsItsCooldownInTheSaveAndGoingIdleRejectsItsQuest()
	{
		var p = Start("{\"lvl\":2}", () => Customers());
		Complete(p, c);
		long next = c.NextTimer;
		p = Reload(() => Customers());
		Assert.Equal(next, c.NextTimer);
		Assert.Null(c.Quest);
		// Going idle and back to NONE hands out a quest. Idling again rejects it and removes it
		// from the player's citizen quests.
		c.StateChange(EntityState.IDLE);
		c.StateChange(EntityState.NONE);
		var q = c.Quest;
		Assert.NotNull(q);
		c.StateChange(EntityState.IDLE);
		Assert.Null(c.Quest);
		Assert.Null(p.CitizenQuests.Get(q.id));
		Assert.Empty(Errors);
	}

	[Fact]
	public void QuestPoolChangeGivesEveryFreeCustomerAQuest()
	{
		var p = Start("{\"lvl\":2}", () => Customers(true));
		Assert.True(c.Quest == null ^ c2.Quest == null);
		p.LevelUp();
		Assert.True(c.Quest == null ^ c2.Quest == null);
		p.LevelUp();
		Assert.True(c.Quest != null && c2.Quest != null);
		// Two level-ups took the save from level 2 to 4. Editing it back to 3 leaves one customer
		// with a quest and one quest saved.
		p = Reload(() => Customers(true), s => s.Replace("\"lvl\":4", "\"lvl\":3"));
		Assert.True(c.Quest == null ^ c2.Quest == null);
		Assert.Single(p.CitizenQuests.Serialize().Get<JsonArray>("q"));
		Assert.Empty(Errors);
	}
}

/*
 * Tests boat cargo quests and board orders. It covers loading cargo need by need, departing with a
 * completed quest and collecting its rewards after the return time, and completing an order that
 * is paid when transport arrives. It also saves both quest sets and runs a tutorial step that
 * finds no order. Each test starts a player at a given level; level 1 has no board orders and
 * level 2 has three.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using UnityEngine;
using Xunit;

public class QuestTests : GameTest
{
	Player Load(int lvl) => Start("{\"lvl\":" + lvl + "}");

	[Fact]
	public void Cargo()
	{
		var p = Load(3);
		var b = p.BoatQuests;
		int full = 0, wood = p.Items.ItemCount(5);
		b.onFullLoad += () => full++;
		// This quest needs one more of item 5 than the player holds, plus one of item 6.
		var q = new Quest { Needs = { new Item(5, wood + 1), new Item(6, 1) } };
		// LoadCargo for need 0 fails until the full count is held, then takes all of it: wood + 1
		// taken leaves 0.
		Assert.False(b.LoadCargo(q, 0));
		Give(p, 5, 1);
		Assert.True(b.LoadCargo(q, 0));
		Assert.Equal(0, p.Items.ItemCount(5));
		Give(p, 5, 9);
		// A need already loaded can't be loaded again, so the 9 extra items stay with the player.
		Assert.False(b.LoadCargo(q, 0));
		Assert.Equal(0, full);
		Give(p, 6, 1);
		// Loading the last need completes the quest and raises onFullLoad exactly once.
		Assert.True(b.LoadCargo(q, 1));
		Assert.True(q.done && full == 1);
		Assert.Equal(9, p.Items.ItemCount(5));
	}

	[Fact]
	public void DepartAndReward()
	{
		var p = Load(3);
		var b = p.BoatQuests;
		var q = b.ActiveQuests.Single();
		Assert.False(b.Depart());
		Fill(p, q);
		Assert.True(b.HaveCompleteQuest && b.Depart());
		// Departing starts a 600 return time, moves the quest's rewards into BonusList and
		// replaces the quest with a new one.
		Assert.Equal(600, b.ReturnTime);
		Assert.Equal(q.Rewards, b.BonusList);
		Assert.DoesNotContain(q, b.ActiveQuests);
		Fill(p, b.ActiveQuests.Single());
		// While the boat is away, a second completed quest can't depart.
		Assert.False(b.Depart());
		Host.Run(600, 1);
		Assert.Equal(0, b.ReturnTime);
		int got = 0, gems = p.Items.ItemCount(2);
		b.OnGotReward += () => got++;
		// BonusList is set directly so the collected amount is known: 4 gems.
		b.BonusList = new System.Collections.Generic.List<Item> { new Item(2, 4) };
		Assert.True(b.HaveAvaliableBonus());
		b.CollectBonus();
		Assert.True(got == 1 && !b.HaveAvaliableBonus());
		Assert.Equal(gems + 4, p.Items.ItemCount(2));
	}

	[Theory]
	[InlineData(1, 0)]
	[InlineData(2, 3)]
	public void Board(int lvl, int orders)
	{
		var p = Load(lvl);
		var b = p.BoardQuests;
		Assert.Equal(orders, b.ActiveQuests.Count);
		if (orders == 0) return;
		// Takes the middle order of three; after payment the other two shift to the front and a
		// new one is appended, keeping three.
		var o = b.ActiveQuests[1];
		var others = b.ActiveQuests.Where(x => x != o).ToList();
		foreach (var n in o.Needs) Give(p, n.id, n.Count);
		int coins = p.Items.ItemCount(1);
		var had = o.Needs.Select(n => p.Items.ItemCount(n.id) - n.Count).ToList();
		// complete takes the needs at once, but the reward coins come only with OnTransportArrive.
		b.complete(o);
		Assert.True(o.done);
		Assert.Equal(had, o.Needs.Select(n => p.Items.ItemCount(n.id)));
		b.OnTransportArrive();
		Assert.Equal(coins + o.Rewards.Sum(r => r.Count), p.Items.ItemCount(1));
		Assert.DoesNotContain(o, b.ActiveQuests);
		Assert.Equal(others, b.ActiveQuests.Take(2));
		Assert.Equal(3, b.ActiveQuests.Count);
	}

	[Fact]
	public void SaveAndLoad()
	{
		var p = Load(3);
		Fill(p, p.BoatQuests.ActiveQuests.Single());
		p.BoatQuests.Depart();
		p.BoardQuests.complete(p.BoardQuests.ActiveQuests[0]);
		string boat = p.BoatQuests.Serialize().ToString(), board = p.BoardQuests.Serialize().ToString();
		p = Reload(null);
		Assert.Equal(boat, p.BoatQuests.Serialize().ToString());
		Assert.Equal(board, p.BoardQuests.Serialize().ToString());
		// After reload the boat is still away with its bonus, and the first order is still done.
		Assert.True(p.BoatQuests.ReturnTime > 590 && p.BoatQuests.BonusList.Count > 0 && p.BoardQuests.ActiveQuests[0].done);
	}

	[Fact]
	public void BoardStepWithoutOrdersLogs()
	{
		Load(1);
		// With no orders at level 1 the step stops the tutorial at once and logs why.
		var t = Scene.Tutorial(typeof(TutorialActionBoardMakeComplete));
		t.Play();
		Assert.Null(t.currentStage);
		Assert.Contains("Board doesn't have any active quests", Logs);
	}
}

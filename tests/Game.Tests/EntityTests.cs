/*
 * Drives map entities through the shared scene: farms sowing and harvesting, crafter job queues
 * and drops, garbage cleared by taps, the panda, the money tree's daily reward and streak, drop
 * icons, and the sowing window with its swipe distance. Tests build one entity at the origin,
 * advance time with Frames or Host.Run, tap with Tap, and read animator states, item counts and
 * the saved JSON, often after a Reload.
 */
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using Xunit;

public class EntityTests : GameTest
{
	static readonly Vector3 At = Vector3.zero;
	/// <summary>
	/// Returns the first entry of the saved entity list.
	/// </summary>
	static JsonObject Saved(Player p) => (JsonObject)p.Serialize().Get<JsonObject>("ents").Get<JsonArray>("l")[0];
	static ItemData Item(int id) => ItemDatabase.instance[id];

	[Fact]
	public void FarmGrowsReadiesAndHarvests()
	{
		EntityFarm f = null;
		var p = Start("{\"items\":{\"c\":{\"3\":2}}}", () => f = Scene.Farm(At));
		Assert.True(Anim(f, "idle"));
		var jobs = f.GetData<ComponentJobQueueData>();
		jobs.AddJob(3, 2, 60);
		Assert.True(Anim(f, "grow_wheat_1"));
		// The 60 s job shows its second growth stage after 30 s and is ready after 61 s.
		Frames(30);
		Assert.True(Anim(f, "grow_wheat_2"));
		Frames(31);
		Assert.True(Anim(f, "ready_wheat"));
		Assert.True(jobs.ClaimDrop(jobs.GetDrop()[0]));
		Assert.True(Anim(f, "harvest_wheat"));
		Assert.Equal(EntityState.NONE, f.CurrentEntityState);
		Assert.Equal(4, p.Items.ItemCount(3));
		Assert.Empty(Errors);
	}

	[Fact]
	public void LastSeedAndAllSpentCountStockJobsAndDrops()
	{
		EntityFarm f = null;
		var p = Start("{\"items\":{\"c\":{\"3\":2}}}", () => f = Scene.Farm(At));
		Assert.True(EntityFarm.IsLastSeed(new Item(3, 2)));
		Assert.False(EntityFarm.IsLastSeed(new Item(3, 1)));
		Assert.False(EntityFarm.IsAllSpent(3));
		// IsAllSpent looks past the stock: a queued job, and then its unclaimed drop, each keep
		// item 3 from counting as spent.
		Give(p, 3, -2);
		Assert.True(EntityFarm.IsAllSpent(3));
		Assert.False(EntityFarm.IsAllSpent(7));
		var jobs = f.GetData<ComponentJobQueueData>();
		jobs.AddJob(3, 1, 5);
		Assert.False(EntityFarm.IsAllSpent(3));
		Frames(6);
		Assert.False(EntityFarm.IsAllSpent(3));
		// While that drop waits, holding 1 and using 1 is not the last seed. Once the drop is
		// claimed, holding 2 and using 2 is.
		Give(p, 3, 1);
		Assert.False(EntityFarm.IsLastSeed(new Item(3, 1)));
		jobs.ClaimDrop(jobs.GetDrop()[0]);
		Assert.True(EntityFarm.IsLastSeed(new Item(3, 2)));
	}

	[Fact]
	public void JobsFinishInTurnAndDropsAreClaimedOnce()
	{
		EntityCrafter c = null;
		var p = Start("{\"items\":{\"c\":{}}}", () => c = Scene.Factory(At));
		int finished = 0;
		c.jobs.OnProduceFinish += (_, _) => finished++;
		c.jobs.AddJob(3, 1, 10);
		c.jobs.AddJob(4, 2, 10);
		// The jobs run one after another. At 9.5 s neither has finished, at 10.5 s the second (id
		// 4) is current, and after 20.5 s both are done and the crafter is back to NONE.
		Frames(9.5f);
		Assert.Equal(0, finished);
		Assert.Equal(EntityState.PRODUCE, c.CurrentEntityState);
		Frames(1);
		Assert.Equal(4, c.jobs.GetCurrentJob().ID);
		Frames(10);
		Assert.Equal(2, finished);
		Assert.Equal(EntityState.NONE, c.CurrentEntityState);
		var d = c.jobs.GetDrop();
		Assert.Equal("3 4", string.Join(" ", d.Select(x => x.ID)));
		Assert.True(c.TryCollect(d[1]));
		// Collecting the same drop a second time fails, and the count stays at the 2 from the
		// first collect.
		Assert.False(c.TryCollect(d[1]));
		Assert.Equal(2, p.Items.ItemCount(4));
	}

	[Fact]
	public void GarbageIsClearedByTapsAndSavesOnceTouched()
	{
		EntityGarbage g = null;
		var p = Start("{}", () => g = Scene.Garbage(At));
		Assert.False(g.GetData<ComponentMapObjectData>().IsDraggable);
		Assert.True(Anim(g, "Idle_3"));
		// Untouched garbage is not saved. After the first tap it is saved, with its lives as "lv".
		Assert.Empty(p.Serialize().Get<JsonObject>("ents").Get<JsonArray>("l"));
		Tap(At);
		Assert.Equal(2, g.Lives);
		Assert.True(Anim(g, "Harvest_3"));
		Assert.Equal("{\"eId\":1,\"lv\":2}", Saved(p).ToString());
		p = Reload(() => g = Scene.Garbage(At));
		Assert.Equal(2, g.Lives);
		Assert.True(Anim(g, "Idle_2"));
		// Two more taps use up the last 2 lives and remove the view. A reload keeps it at 0 lives
		// with no view.
		Tap(At);
		Tap(At);
		Frames(0.1f);
		Assert.False(g.ViewGameObject);
		Reload(() => g = Scene.Garbage(At));
		Assert.Equal(0, g.Lives);
		Assert.Null(g.ViewObject);
		Assert.Empty(Errors);
	}

	[Fact]
	public void PandaIsHungryAndASecondTapShowsTheBuildingItNeeds()
	{
		_EntityCutscenePanda e = null;
		Start("{}", () => e = Scene.Panda(At));
		var an = e.ViewGameObject.GetComponent<Animator>();
		Assert.True(an.GetBool("IsHungry") && !an.GetBool("IsReady") && Anim(e, "Sad1"));
		var u = e.ViewGameObject.GetComponent<Unit>();
		// Sets the panda walking around one point of radius 0.3, so the final check can show that
		// the click holds it still.
		u.MoveAround(new UnitPath { points = { new PathEntry { Point = new PathPoint { center = At, radius = 0.3f } } } });
		Tap(At);
		Assert.Empty(e.BubbleNode.GetComponentsInChildren<IconBubble>());
		// The first tap shows no icon. Only the second shows one bubble and the level message.
		Tap(At);
		Assert.Single(e.BubbleNode.GetComponentsInChildren<IconBubble>());
		Assert.Equal("Level 3 needed", SoaringText.instance.Text.text);
		var at = u.transform.position;
		Frames(4);
		Assert.True(an.GetBool("Click") && u.transform.position == at);
		Assert.Empty(Errors);
	}

	[Fact]
	public void MoneyTreeGrowsPaysTenGemsThenAsksToComeTomorrow()
	{
		EntityDaily t = null;
		var p = Start("{\"lvl\":5,\"ents\":{\"l\":[{\"eId\":1,\"row\":3}]}}", () => { Scene.Spawner(); t = Scene.MoneyTree(At); });
		t.ViewGameObject.transform.Find("Tree").gameObject.AddComponent<Animator>().SetStateLength("big", 2);
		t.PlayGrowAnim(MoneyTreeState.small);
		Tap(At);
		Assert.IsType<UIMoneyTree>(WindowBase.Opened.Single());
		WindowBase.Opened.Single().Close(true);
		// Runs one day and one second in 60 s frames.
		Host.Run(86401, 60);
		Assert.Null(t.CurrentJob);
		int gems = p.Items.Gems.Count;
		Tap(At);
		// Right after the tap the gems are unchanged and InARow reads 0. The 10 gems land within
		// the next 3 s.
		Assert.Equal((gems, 0), (p.Items.Gems.Count, t.InARow));
		Frames(3);
		Assert.Equal(gems + 10, p.Items.Gems.Count);
		int coins = p.Items.Coins.Count;
		Assert.True(t.CollectAll());
		Assert.False(t.CollectAll());
		Assert.Equal(coins + 25, p.Items.Coins.Count);
		Tap(At);
		Assert.Equal("Come back tomorrow", SoaringText.instance.Text.text);
		Assert.Empty(WindowBase.Opened);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(0, "1:2 1:3 1:2 1:3 1:2 1:3 1:2 1:3 1:2 1:3")]
	[InlineData(2, "1:25 1:25 2:1")]
	[InlineData(6, "1:100 1:100 2:1 2:1 2:1 2:1 2:1")]
	public void DailyBonusIsSplitIntoDrops(int row, string drops)
	{
		EntityDaily t = null;
		var p = Start("{\"lvl\":5,\"ents\":{\"l\":[{\"eId\":1,\"row\":" + row + ",\"state\":4}]}}", () => { Scene.Spawner(); t = Scene.MoneyTree(At); });
		var d = t.GetData<ComponentJobQueueData>().GetDrop();
		Assert.Equal(drops, string.Join(" ", d.Select(x => x.ID + ":" + x.Count)));
		Assert.True(t.CollectAll());
		// The player holds 100 coins, so the coins equal 100 plus every item-1 drop. For row 2
		// that is 100 + 25 + 25 = 150.
		Assert.Equal(100 + d.Where(x => x.ID == 1).Sum(x => x.Count), p.Items.Coins.Count);
	}

	[Theory]
	[InlineData(0, 3, 3, true)]
	[InlineData(-1, 3, 4, false)]
	[InlineData(-1, 6, 0, false)]
	[InlineData(-2, 3, 0, false)]
	public void StreakGrowsOnADailyLoginAndSaves(int days, int row, int now, bool collected)
	{
		EntityDaily t = null;
		// The save's day is today's day number shifted by days. The same day keeps row and the
		// collected flag. Yesterday moves 3 to 4 but 6 to 0. Two days back restarts at 0.
		var p = Start("{\"lvl\":5,\"day\":" + (Clocks.time / 86400 + days) + ",\"ents\":{\"l\":[{\"eId\":1,\"cl\":true,\"row\":" + row + ",\"state\":2}]}}", () => { Scene.Spawner(); t = Scene.MoneyTree(At); });
		Assert.Equal(now, t.InARow);
		Assert.Equal(collected, t.IsCollected);
		var s = Saved(p);
		Assert.Equal((collected, now, 2), (s.Get<bool>("cl"), s.Get<int>("row"), s.Get<int>("state")));
		string Drops() => string.Join(" ", t.GetData<ComponentJobQueueData>().GetDrop().Select(x => x.ID + ":" + x.Count));
		for (int d = 1; d <= 2; d++)
		{
			// Each pass runs past the next daily change, and the saved row grows by one.
			Host.Run(Clocks.TillDaily + 1, 60);
			Saved(p);
			Assert.Equal(now + d, Saved(p).Get<int>("row"));
			// The tree offers the new day's reward.
			var drops = Drops();
			// Refresh must leave the offered drops as they were.
			t.Refresh();
			Assert.Equal(Drops(), drops);
		}
	}

	[Theory]
	[InlineData(4, false)]
	[InlineData(5, true)]
	public void MoneyTreeIsClickableFromLevelFive(int level, bool selected)
	{
		EntityDaily t = null;
		Start("{\"lvl\":" + level + "}", () => { Scene.Spawner(); t = Scene.MoneyTree(At); });
		Tap(At);
		Assert.Equal(selected, ComponentMapObjectData.Selected == t.GetData<ComponentMapObjectData>());
	}

	[Fact]
	public void FactoryShowsOneIconPerDropItemAndZzzWhenIdle()
	{
		EntityCrafter f = null;
		var p = Start("{\"lvl\":3,\"items\":{\"c\":{}}}", () => f = Scene.Factory(At));
		var node = f.BubbleNode;
		bool Zzz() => Bubbles.Get(node, "ind")?.transform.Find("zzz");
		int Icons() => Bubbles.GetBubbles<IconBubble>(node).Count;
		// The idle Zzz appears between 0.5 and 1.1 s after the start.
		Frames(0.5f);
		Assert.False(Zzz());
		Frames(0.6f);
		Assert.True(Zzz());
		f.StartJob(Item(7), 1);
		f.jobs.AddJob(7, 1, 1);
		f.jobs.AddJob(3, 1, 1);
		// No icons show while the jobs produce. After 93 s the three jobs' drops show two icons,
		// one per item.
		Assert.Equal(0, Icons());
		Frames(93);
		Assert.Equal(2, Icons());
		Assert.True(f.TryCollect(f.jobs.GetDrop()[1]));
		Frames(1);
		// The collected drop's icon lasts through the next second and is gone 0.3 s later.
		// Clicking the remaining icon claims its drop, bringing item 7 to 2.
		Assert.Equal(2, Icons());
		Frames(0.3f);
		Assert.Equal(1, Icons());
		Bubbles.GetBubbles<IconBubble>(node)[0].onClick();
		Assert.Equal(2, p.Items.ItemCount(7));
		Assert.Equal(0, Icons());
		// With no drops or jobs left, the Zzz returns within 1.1 s.
		Frames(1.1f);
		Assert.True(Zzz());
		Assert.Empty(Errors);
	}

	[Fact]
	public void ATapOnAFarmOpensTheWindowToHarvestOrToSowAHeldSeedAndATapElsewhereClosesIt()
	{
		EntityFarm f = null;
		var p = Start("{\"items\":{\"c\":{}}}", () => f = Scene.Farm(At));
		var w = GUIManager.Instance.GetWindow<SowOrHarwestInterface>();
		// An empty farm with no seeds ignores the tap. Once its job is ready, a tap opens the
		// window to harvest, with no seed chosen.
		Tap(At);
		Assert.False(w.IsOpened);
		f.GetData<ComponentJobQueueData>().AddJob(3, 2, 1);
		Frames(2);
		Tap(At);
		Assert.True(w.IsOpened && w.Seed == null);
		// This tap harvests the 2 wheat. Now that a seed is held, the window stays open with it
		// chosen for sowing.
		Tap(At);
		Assert.Equal(2, p.Items.ItemCount(3));
		Assert.True(w.IsOpened && w.Seed == Item(3));
		Tap(new Vector3(8, 0, 4));
		Assert.False(w.IsOpened);
		Assert.Empty(Errors);
	}

	[Fact]
	public void TheSowingWindowListsTheHeldSeedsAndATapOnOneChoosesWhatADragSows()
	{
		EntityFarm f = null;
		var p = Start("{\"items\":{\"c\":{\"3\":2,\"4\":1}}}", () => f = Scene.Farm(At));
		Tap(At);
		var w = GUIManager.Instance.GetWindow<SowOrHarwestInterface>();
		var b = w.Seeds.GetComponentsInChildren<UIDialogButton>();
		Assert.Equal("wheat x2 corn x1", string.Join(" ", b.Select(x => x.Caption.text)));
		Assert.Equal(Item(3), w.Seed);
		var at = b[1].Button.transform.position;
		Input.Tap(at.x, at.y);
		Frames(0.1f);
		Assert.Equal(Item(4), w.Seed);
		// Tapping the farm sows the chosen corn: its one seed is spent, wheat stays at 2, and the
		// current job is item 4.
		Tap(At);
		Assert.Equal((2, 0), (p.Items.ItemCount(3), p.Items.ItemCount(4)));
		Assert.Equal(4, f.GetData<ComponentJobQueueData>().GetCurrentJob().ID);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SwipeOverAFarmAddsItsDistanceAndSaves()
	{
		Start("{}", () => Scene.Farm(At));
		GUIManager.Instance.OpenWindow<SowOrHarwestInterface>().Seed = Item(3);
		Vector3 a = Camera.main.WorldToScreenPoint(new Vector3(-0.3f, 0, 0)), b = Camera.main.WorldToScreenPoint(new Vector3(0.3f, 0, 0));
		// The expected distance is the swipe's screen vector, each axis taken as a fraction of the
		// screen size, with its length times 100.
		float d = new Vector2((b.x - a.x) / Screen.width, (b.y - a.y) / Screen.height).magnitude * 100;
		Input.mousePosition = a;
		Input.SetButton(true);
		Frames(0.1f);
		Input.mousePosition = b;
		Frames(0.1f);
		Assert.Equal(d, SwipeDistance.GetDistance(2), 3);
		Input.SetButton(false);
		Frames(0.1f);
		// Pressing again at a without moving adds nothing.
		Input.mousePosition = a;
		Input.SetButton(true);
		Frames(0.1f);
		Assert.Equal(d, SwipeDistance.GetDistance(2), 3);
		Reload(() => Scene.Farm(At));
		// After a reload the distance comes back rounded down to a whole number.
		Assert.Equal(Mathf.FloorToInt(d), SwipeDistance.GetDistance(2));
		Assert.Empty(Errors);
	}
}

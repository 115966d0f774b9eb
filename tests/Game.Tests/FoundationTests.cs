/*
 * Checks the data layer: task and unit databases by id, category and producer, the default
 * category formulas, research that survives a save, and the clamped ancient bonus chance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using ML.Engine.Utility;
using UnityEngine;
using Xunit;

public class FoundationTests : GameTest
{
	/// <summary>
	/// Exposes the entries list, so an entry of the wrong type can be put into a task database.
	/// </summary>
	class Tasks : TaskDatabase
	{
		public void Add(DatabaseEntry e) => entries.Add(e);
	}

	static int[] Ids(IEnumerable<DatabaseEntry> l) => l.Select(e => e.id).ToArray();

	static Expression.Arg A(string n, double v) => new Expression.Arg(n, v);

	[Fact]
	public void TasksByIdCategoryAndProducer()
	{
		var db = DataManager.tasks;
		Assert.Equal("Mill order", db[3].name);
		Assert.Null(db[99]);
		Assert.Equal(new[] { 3, 4 }, Ids(db.GetByCategory(QuestType.Board)));
		Assert.Equal(new[] { 1, 2, 5, 6 }, Ids(db.GetByCategory(QuestType.Citizen, QuestType.Boat)));
		Assert.Empty(db.GetByCategory(new QuestType[0]));
		Assert.Equal(new[] { 5 }, Ids(db.GetProducers(ItemDatabase.instance[5])));
		Assert.Equal(6, db.GetProducers(ItemDatabase.instance[1]).Count);
		// Category 2 maps to its name, while id 9 comes back as its number in text.
		Assert.Equal(("Boat", "9"), (db.GetCategory(2), db.GetCategory(9)));
		var mixed = Database.Load<Tasks, TaskData>("tasks");
		var unit = ScriptableObject.CreateInstance<UnitData>();
		unit.id = 7;
		mixed.Add(unit);
		// Reading the UnitData entry through the task database throws rather than giving null.
		Assert.Throws<InvalidCastException>(() => mixed[7]);
	}

	[Fact]
	public void CategoryFormulasAtTheirDefaults()
	{
		var want = new Dictionary<string, double> { ["RewardPositionsMax"] = 1, ["RewardSize"] = 4, ["RewardItemCount"] = 1,
			["TaskPrice"] = 150, ["TaskSize"] = 3.5, ["TaskPositionsMax"] = 4, ["TaskItemCount"] = 2.5, ["ItemDropProbability"] = 0.5 };
		var s = new TaskDatabase.CategorySettings();
		// Evaluates each Expression field with the default values of its argument attributes and
		// compares the result with want to 9 places.
		foreach (var f in typeof(TaskDatabase.CategorySettings).GetFields())
			if (f.GetValue(s) is Expression e)
				Assert.Equal(want.GetOrDefault(f.Name), e.Evaluate(f.GetCustomAttributes<ExpressionArgumentAttribute>().Select(a => A(a.Name, a.DefaultValue)).ToArray()), 9);
		var boat = DataManager.tasks.Settings[2];
		Assert.Equal((QuestType.Boat, 2.0), (boat.Category, boat.RewardPositionsMax.Evaluate()));
	}

	[Fact]
	public void UnitsByIdAndIdExamplePrintsName()
	{
		var u = DataManager.units;
		Assert.Null(u[9]);
		Assert.Equal((EntryTypes.Unit, "none", (byte)0, "Main"), (u[2].Type, u[2].GetCategoryKey(), u[2].GetCategoryID(), u.GetCategory(0)));
		var go = Scene.Obj("Example");
		go.AddComponent<IdPropertyExample>().id = 2;
		go.SetActive(true);
		Host.Frame();
		// IdPropertyExample with id 2 logs that unit's name once it starts.
		Assert.Contains("Explorer", Logs);
		Assert.Empty(Errors);
	}

	[Fact]
	public void ResearchSurvivesSaveAndLoad()
	{
		EntityAncient a = null;
		Start(null, () => a = Scene.Ancient(Vector3.zero));
		var mob = EntityDatabase.instance[1];
		Assert.True(a.StartResearch(mob));
		Reload(() => a = Scene.Ancient(Vector3.zero));
		// After the reload the research points to the same mob object from the database and back
		// to its ancient.
		Assert.Same(mob, a.Research.Mob);
		Assert.Same(a, a.Research.Ancient);
		Assert.Empty(Errors);
	}

	[Theory, InlineData(-5, 0), InlineData(40, 40), InlineData(150, 100)]
	public void AncientBonusChanceClamps(int stored, int chance) => Assert.Equal(chance, new AncientBonus(2, 1, stored).Chance);
}

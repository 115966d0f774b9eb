using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using ML.Engine.Utility;
using UnityEngine;
using Xunit;

public class FoundationTests : GameTest
{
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
		Assert.Equal(("Boat", "9"), (db.GetCategory(2), db.GetCategory(9)));
		var mixed = Database.Load<Tasks, TaskData>("tasks");
		var unit = ScriptableObject.CreateInstance<UnitData>();
		unit.id = 7;
		mixed.Add(unit);
		Assert.Throws<InvalidCastException>(() => mixed[7]);
	}

	[Fact]
	public void CategoryFormulasAtTheirDefaults()
	{
		var want = new Dictionary<string, double> { ["RewardPositionsMax"] = 1, ["RewardSize"] = 4, ["RewardItemCount"] = 1,
			["TaskPrice"] = 150, ["TaskSize"] = 3.5, ["TaskPositionsMax"] = 4, ["TaskItemCount"] = 2.5, ["ItemDropProbability"] = 0.5 };
		var s = new TaskDatabase.CategorySettings();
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
		Assert.Contains("Explorer", Logs);
		Assert.Empty(Errors);
	}

	[Fact]
	public void ResearchSurvivesSaveAndLoad()
	{
		var save = Path.Combine(Dir, "s.json");
		EntityAncient Build()
		{
			Host.Start();
			Scene.Player(false);
			var a = Scene.Ancient(Vector3.zero);
			Scene.Load(save);
			return a;
		}
		var mob = EntityDatabase.instance[1];
		Assert.True(Build().StartResearch(mob));
		Player.Save(true, false);
		Scene.Reset(Dir);
		var ancient = Build();
		Assert.Same(mob, ancient.Research.Mob);
		Assert.Same(ancient, ancient.Research.Ancient);
		Assert.Empty(Errors);
	}

	[Theory, InlineData(-5, 0), InlineData(40, 40), InlineData(150, 100)]
	public void AncientBonusChanceClamps(int stored, int chance) => Assert.Equal(chance, new AncientBonus(2, 1, stored).Chance);

	[Theory]
	[InlineData("2 + 3*4 - 1", 13)]
	[InlineData("2^3^2", 512)]
	[InlineData("-2^2 + (1+2)*-3", -13)]
	[InlineData("PF * S / (SF * P)", 2.5)]
	[InlineData("L^0.5 / 8", 0.5)]
	[InlineData("", 0)]
	public void ExpressionEvaluates(string formula, double value) =>
		Assert.Equal(value, new Expression(formula).Evaluate(A("PF", 100), A("S", 1), A("SF", 4), A("P", 10), A("L", 16)), 9);

	[Fact]
	public void JsonRoundTripAndGet()
	{
		var o = new JsonObject { ["i"] = 7, ["l"] = 1L << 40, ["f"] = 1.5f, ["s"] = "x", ["b"] = true, ["n"] = null,
			["a"] = new JsonArray { 1, new JsonObject { ["u"] = (ushort)3 } } };
		var r = JsonObject.FromJson(o.ToJson());
		Assert.Equal(o.ToJson(), r.ToJson());
		Assert.IsType<int>(r["i"]);
		Assert.IsType<long>(r["l"]);
		Assert.Equal((ushort)3, ((JsonObject)((JsonArray)r["a"])[1]).Get<ushort>("u"));
		Assert.Equal((7L, 7f, true, 1.5, "x"), (r.Get<long>("i"), r.Get<float>("i"), r.Get<bool>("b"), r.Get<double>("f"), r.Get<string>("s")));
		Assert.Equal((-1, -1, -1), (r.Get("none", -1), r.Get("n", -1), JSONHelper.Get(null, "i", -1)));
		Assert.Null(JsonObject.FromJson("{bad"));
		Assert.Null(JsonObject.FromJson("[1]"));
	}

	[Fact]
	public void LanguageFormatsAndKeepsUnknownKeys() =>
		Assert.Equal(("Level 5 needed", "no_key"), (Language.Get("Level_needed", 5), Language.Get("no_key")));

	[Fact]
	public void ClocksTickOnceAGameSecond()
	{
		Assert.Equal(("0:59", "1:01:01"), (Clocks.SecToTime(59), Clocks.SecToTime(3661)));
		int n = 0;
		Action tick = () => n++;
		Clocks.OnTick += tick;
		Host.Frame();
		n = 0;
		Frames(10.5f);
		Clocks.OnTick -= tick;
		Assert.Equal(10, n);
	}

	[Fact]
	public void ExtensionsAtTheEdges()
	{
		int[] a = { 1, 2, 3 }, none = { };
		Assert.Equal((0, 0, 0, 3), (none.First(), a.Get(3), a.Get(-1), a.Get(2)));
		Assert.Equal("x", new object[] { 1, "x" }.First<string>(null));
		Assert.Equal((3, 1, 0), (a.GetClamped(7), a.GetClamped(-1), none.GetClamped(0)));
		Assert.Equal((false, false, true), (a.IsInRange(-1), a.IsInRange(3), a.IsInRange(0)));
	}
}

using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>Sowing (Seed set) or harvesting: a drag over farms plants a seed in each idle one or claims each ready one; OnDrag tells each frame's entity view, OnDragEnd the release. For sowing it lists the seeds to choose from. While it is open, taps reach only farms and the window: any other tap closes it.</summary>
public class SowOrHarwestInterface : WindowBase
{
	public static event Action<EntityView> OnDrag;
	public static event Action OnDragEnd;
	public ItemData Seed;
	[Tooltip("Items a sown seed gives")]
	public int Yield = 2;
	public GUIList Seeds;
	[SerializeField] UIDialogButton buttonPrefab;
	List<ItemData> seeds = new List<ItemData>();
	bool dragging;

	protected override void Awake()
	{
		base.Awake();
		Seeds.Template = buttonPrefab;
	}

	/// <summary>A tap on a farm of the current player opens the window for harvesting when the farm holds drops, else for sowing with the seeds the player holds that the farm can grow, the first chosen; false (nothing opens) when there is none.</summary>
	public static bool Open(EntityFarm farm)
	{
		if (!farm.Player.IsCurrent()) return false;
		var items = Player.Current.Items;
		var seeds = farm.IsReady() ? new List<ItemData>() : ItemDatabase.instance.Items.FindAll(i => i.plantable && i.GetRecipe(farm) != null && items.ItemCount(i.id) > 0);
		if (!farm.IsReady() && seeds.Count == 0) return false;
		var w = GUIManager.Instance.GetWindow<SowOrHarwestInterface>();
		w.seeds = seeds;
		w.Seed = seeds.Count > 0 ? seeds[0] : null;
		w.Open();
		return true;
	}

	/// <summary>No shade: the map stays in view, and taps on farms reach them.</summary>
	public override void ShowShadow() { }

	public override void OnShow()
	{
		var farms = Player.Current.Entities.GetEntities<EntityFarm>().ConvertAll(f => f.ViewGameObject);
		farms.Add(gameObject);
		GameCamera.Allow(this, GameCamera.Restrictions.Clicks, Close, farms.ToArray());
		List();
	}

	/// <summary>A button for each seed, with its name and count; a tap chooses it (the chosen one is disabled).</summary>
	void List()
	{
		Seeds.Clear();
		for (int i = 0; i < seeds.Count; i++)
		{
			var s = seeds[i];
			UIOrdersInterface.Add(Seeds, i, s.name + " x" + Player.Current.Items.ItemCount(s.id), s != Seed, () =>
			{
				Seed = s;
				List();
			});
		}
	}

	void Update()
	{
		if (!Input.GetMouseButton(0))
		{
			EndDrag();
			return;
		}
		dragging = true;
		if (!Physics.Raycast(GameCamera.instance.camera.ScreenPointToRay(Input.mousePosition), out var hit)) return;
		var v = hit.collider.GetComponentInParent<EntityView>();
		if (!v || !v.Entity) return;
		OnDrag?.Invoke(v);
		if (v.Entity is EntityFarm f) Work(f, f.GetData<ComponentJobQueueData>());
	}

	void Work(EntityFarm f, ComponentJobQueueData jobs)
	{
		var items = Player.Current.Items;
		if (!Seed) jobs.ClaimDropAll(true, null, DisplayType.Drop);
		else if (f.IsIdle() && items.ItemCount(Seed.id) > 0)
		{
			items.AddItem(Seed.id, -1, f.ViewGameObject, StatisticTag.Buy, ProcessMethod.Craft);
			jobs.AddJob(Seed.id, Yield, Seed.GetRecipe(f).Time);
			List();
		}
	}

	void EndDrag()
	{
		if (dragging) OnDragEnd?.Invoke();
		dragging = false;
	}

	public override void OnHide()
	{
		GameCamera.Disallow(this);
		EndDrag();
	}
}

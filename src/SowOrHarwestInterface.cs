using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>Sowing (Seed set) or harvesting: a drag over farms plants a seed in each idle one or claims each ready one; OnDrag tells each frame's entity view, OnDragEnd the release. While it is open, taps reach only farms: any other tap closes it.</summary>
public class SowOrHarwestInterface : WindowBase
{
	public static event Action<EntityView> OnDrag;
	public static event Action OnDragEnd;
	public ItemData Seed;
	[Tooltip("Items a sown seed gives")]
	public int Yield = 2;
	bool dragging;

	/// <summary>A tap on a farm of the current player opens the window for harvesting when the farm holds drops, else for sowing with a seed the player holds that the farm can grow; false (nothing opens) when there is none.</summary>
	public static bool Open(EntityFarm farm)
	{
		if (!farm.Player.IsCurrent()) return false;
		var items = Player.Current.Items;
		var seed = farm.IsReady() ? null : ItemDatabase.instance.Items.Find(i => i.plantable && i.GetRecipe(farm) != null && items.ItemCount(i.id) > 0);
		if (!farm.IsReady() && !seed) return false;
		var w = GUIManager.Instance.GetWindow<SowOrHarwestInterface>();
		w.Seed = seed;
		w.Open();
		return true;
	}

	/// <summary>No shade: the map stays in view, and taps on farms reach them.</summary>
	public override void ShowShadow() { }

	public override void OnShow()
	{
		var farms = Player.Current.Entities.GetEntities<EntityFarm>().ConvertAll(f => f.ViewGameObject);
		GameCamera.Allow(this, GameCamera.Restrictions.Clicks, Close, farms.ToArray());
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

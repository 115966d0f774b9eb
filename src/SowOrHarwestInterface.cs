using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>Sowing (Seed set) or harvesting: a drag over farms plants a seed in each idle one or claims each ready one; OnDrag tells each frame's entity view, OnDragEnd the release.</summary>
public class SowOrHarwestInterface : WindowBase
{
	public static event Action<EntityView> OnDrag;
	public static event Action OnDragEnd;
	public ItemData Seed;
	[Tooltip("Items a sown seed gives")]
	public int Yield = 2;
	bool dragging;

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

	public override void OnHide() => EndDrag();
}

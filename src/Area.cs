using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>A piece of the map opened for a price and a wait: a child of the AreaManager; Nodes are ground boxes over the A* cells whose area number is its Index.</summary>
public class Area : MonoBehaviour
{
	public enum AreaMode { Normal, Blocker }

	public struct NeightbourInfo
	{
		public Area Area;
		public Bounds Bound;
	}

	public static event Action<Area> OnZoneUnlock, OnTimerBegin, OnTimerEnd;
	public static event Action<Area, bool> OnGlobalUnlocked;

	const float Eps = 0.01f;

	public int Index = -1;
	/// <summary>The index of the old area this one was cut from (none: null); a save naming that index opens it.</summary>
	public int? OwnerIndex;
	public AreaMode Mode;
	public int Level;
	public uint GroupMask = 1;
	public bool UnlockedByDefault;
	public ZoneTag TagType;
	/// <summary>Boxes on the ground covering the area's grid cells (x and z span them, y is the ground).</summary>
	public List<Bounds> Nodes = new List<Bounds>();
	public List<Item> CustomPrice = new List<Item>();
	public List<Item> CustomReward = new List<Item>();
	/// <summary>The area's own unlock time in seconds; negative means none is set.</summary>
	public int UnlockTime = -1;
	public List<Area> Neighbours = new List<Area>();

	public bool Unlocked { get; private set; }
	public long UnlockFinishTime { get; private set; }
	public long UnlockTimeCashed { get; private set; }

	public List<Item> Price { get { return AreaManager.Controller.GetAreaPrice(this, CustomPrice); } }
	public List<Item> Reward { get { return AreaManager.Controller.GetAreaReward(this, CustomReward); } }
	/// <summary>The count of the first price item, as the tag shows it.</summary>
	public int BasicPrice
	{
		get
		{
			var price = Price;
			return price.Count > 0 ? price[0].Count : 0;
		}
	}

	/// <summary>A locked normal area with no timer that touches an open area.</summary>
	public bool EnabledForOpen
	{
		get { return Mode == AreaMode.Normal && !Unlocked && UnlockFinishTime <= 0 && Neighbours.Exists(x => x != null && x.Unlocked); }
	}

	public Bounds ZoneBorder
	{
		get
		{
			var bounds = Nodes[0];
			foreach (var n in Nodes)
			{
				bounds.Encapsulate(n.min);
				bounds.Encapsulate(n.max);
			}
			return bounds;
		}
	}

	public Vector3 Center { get { return ZoneBorder.center; } }
	public Vector3 Size { get { return ZoneBorder.size; } }

	public float Space
	{
		get
		{
			float s = 0f;
			foreach (var n in Nodes)
				s += n.size.x * n.size.z;
			return s;
		}
	}

	void Update()
	{
		if (UnlockFinishTime > 0 && Clocks.time >= UnlockFinishTime)
			Complete();
	}

	/// <summary>
	/// Completes a timer that is up and returns true; otherwise, for a locked area with no timer, pays the price
	/// and starts the timer.
	/// </summary>
	public bool DoUnlock()
	{
		if (UnlockFinishTime > 0)
		{
			if (Clocks.time < UnlockFinishTime)
				return false;
			Complete();
			return true;
		}
		if (Unlocked)
			return false;
		// Price and time are taken before the timer starts, so this area does not count as opening yet.
		var price = Price;
		var time = Math.Max(0, AreaManager.Controller.GetAreaUnlockTime(this, UnlockTime));
		var items = Player.Current.Items;
		if (!price.TrueForAll(x => items.ItemCount(x.id) >= x.Count))
			return false;
		foreach (var item in price)
			items.AddItem(item.id, -item.Count, gameObject, StatisticTag.Buy, ProcessMethod.Override);
		UnlockTimeCashed = time;
		UnlockFinishTime = Clocks.time + time;
		if (OnTimerBegin != null)
			OnTimerBegin(this);
		Apply(true);
		return false;
	}

	public void SpeedUp()
	{
		if (UnlockFinishTime > 0)
			Complete();
	}

	void Complete()
	{
		UnlockFinishTime = 0;
		var reward = Reward;
		if (OnZoneUnlock != null)
			OnZoneUnlock(this);
		Set(true, false);
		foreach (var item in reward)
			Player.Current.Items.AddItem(item.id, item.Count, gameObject, StatisticTag.Buy, ProcessMethod.Override);
		if (OnTimerEnd != null)
			OnTimerEnd(this);
		Apply(true);
	}

	/// <summary>notify raises OnGlobalUnlocked; without it the caller applies all areas later.</summary>
	public void Set(bool _unlocked, bool _notify)
	{
		Unlocked = _unlocked;
		Apply(_notify);
	}

	/// <summary>Brings AreaManager.AreasUnlocked in line with Unlocked.</summary>
	public void Apply(bool _notify)
	{
		var list = AreaManager.instance.AreasUnlocked;
		list.Remove(this);
		if (Unlocked && Mode == AreaMode.Normal)
			list.Add(this);
		if (_notify && OnGlobalUnlocked != null)
			OnGlobalUnlocked(this, Unlocked);
	}

	public void ResetIndex()
	{
		Index = AreaManager.instance.GetFreeID();
	}

	/// <summary>Back to locked with no timer, before a save is read.</summary>
	public void BeforeDeserialize()
	{
		if (UnlockFinishTime > 0)
		{
			UnlockFinishTime = 0;
			if (OnTimerEnd != null)
				OnTimerEnd(this);
		}
		Set(false, false);
	}

	/// <summary>{"i": Index} for an opened area, plus "t" (finish time) and "d" (duration) while opening.</summary>
	public JsonObject Serialize()
	{
		if (UnlockFinishTime <= 0 && (!Unlocked || UnlockedByDefault))
			return null;
		var data = new JsonObject();
		data["i"] = Index;
		if (UnlockFinishTime > 0)
		{
			data["t"] = UnlockFinishTime;
			data["d"] = UnlockTimeCashed;
		}
		return data;
	}

	/// <summary>Restores a saved entry; no data (the old bare index) means opened.</summary>
	public void Deserialize(object _data = null)
	{
		var data = _data as JsonObject;
		UnlockFinishTime = JSONHelper.Get(data, "t", 0L);
		UnlockTimeCashed = JSONHelper.Get(data, "d", 0L);
		if (UnlockFinishTime <= 0)
			Set(true, false);
		else if (OnTimerBegin != null)
			OnTimerBegin(this);
	}

	public void FindNeighbours()
	{
		Neighbours = new List<Area>();
		foreach (var info in GetNeighbours(transform.parent.GetComponentsInChildren<Area>(true)))
			if (!Neighbours.Contains(info.Area))
				Neighbours.Add(info.Area);
	}

	/// <summary>Each stretch of this area's edge shared with another area of the list.</summary>
	public List<NeightbourInfo> GetNeighbours(IList<Area> _areas)
	{
		var list = new List<NeightbourInfo>();
		Bounds seg;
		foreach (var area in _areas)
			if (area != this)
				foreach (var a in Nodes)
					foreach (var b in area.Nodes)
						if (Touch(a, b, out seg))
							list.Add(new NeightbourInfo { Area = area, Bound = seg });
		return list;
	}

	/// <summary>The stretches of the outline shared neither with the given neighbours nor between own nodes.</summary>
	public List<Bounds> GetFree(List<NeightbourInfo> _neighbours)
	{
		var cuts = new List<Bounds>();
		Bounds seg;
		foreach (var info in _neighbours)
			cuts.Add(info.Bound);
		for (int i = 0; i < Nodes.Count; i++)
			for (int j = 0; j < Nodes.Count; j++)
				if (i != j && Touch(Nodes[i], Nodes[j], out seg))
					cuts.Add(seg);
		var free = new List<Bounds>();
		foreach (var n in Nodes)
		{
			float y = n.center.y;
			Cut(Box(new Vector3(n.min.x, y, n.min.z), new Vector3(n.min.x, y, n.max.z)), cuts, free);
			Cut(Box(new Vector3(n.max.x, y, n.min.z), new Vector3(n.max.x, y, n.max.z)), cuts, free);
			Cut(Box(new Vector3(n.min.x, y, n.min.z), new Vector3(n.max.x, y, n.min.z)), cuts, free);
			Cut(Box(new Vector3(n.min.x, y, n.max.z), new Vector3(n.max.x, y, n.max.z)), cuts, free);
		}
		return free;
	}

	static Bounds Box(Vector3 _min, Vector3 _max)
	{
		return new Bounds((_min + _max) * 0.5f, _max - _min);
	}

	static bool Near(float a, float b)
	{
		return Mathf.Abs(a - b) < Eps;
	}

	/// <summary>The stretch two boxes share on the ground, flat across x or z.</summary>
	static bool Touch(Bounds a, Bounds b, out Bounds seg)
	{
		float y = a.center.y;
		float lo = Mathf.Max(a.min.z, b.min.z), hi = Mathf.Min(a.max.z, b.max.z);
		float x = Near(a.max.x, b.min.x) ? a.max.x : a.min.x;
		seg = Box(new Vector3(x, y, lo), new Vector3(x, y, hi));
		if (hi - lo > Eps && (Near(a.max.x, b.min.x) || Near(a.min.x, b.max.x)))
			return true;
		lo = Mathf.Max(a.min.x, b.min.x);
		hi = Mathf.Min(a.max.x, b.max.x);
		float z = Near(a.max.z, b.min.z) ? a.max.z : a.min.z;
		seg = Box(new Vector3(lo, y, z), new Vector3(hi, y, z));
		return hi - lo > Eps && (Near(a.max.z, b.min.z) || Near(a.min.z, b.max.z));
	}

	/// <summary>Adds to free the parts of the edge that no cut on the same line covers.</summary>
	static void Cut(Bounds _edge, List<Bounds> _cuts, List<Bounds> _free)
	{
		bool alongZ = _edge.size.x < Eps;
		float lo = alongZ ? _edge.min.z : _edge.min.x, hi = alongZ ? _edge.max.z : _edge.max.x;
		var spans = new List<Vector2>();
		foreach (var c in _cuts)
		{
			var span = alongZ ? new Vector2(c.min.z, c.max.z) : new Vector2(c.min.x, c.max.x);
			bool sameLine = alongZ ? c.size.x < Eps && Near(c.center.x, _edge.center.x) : c.size.z < Eps && Near(c.center.z, _edge.center.z);
			if (sameLine && span.y > lo + Eps && span.x < hi - Eps)
				spans.Add(span);
		}
		spans.Sort((a, b) => a.x.CompareTo(b.x));
		spans.Add(new Vector2(hi, hi));
		foreach (var span in spans)
		{
			if (span.x > lo + Eps)
				_free.Add(alongZ
					? Box(new Vector3(_edge.center.x, _edge.center.y, lo), new Vector3(_edge.center.x, _edge.center.y, span.x))
					: Box(new Vector3(lo, _edge.center.y, _edge.center.z), new Vector3(span.x, _edge.center.y, _edge.center.z)));
			lo = Mathf.Max(lo, span.y);
		}
	}
}

/// <summary>Says whether an area may be opened, what it costs and gives, and how long it takes.</summary>
public abstract class AreaInfoController : MonoBehaviour
{
	public abstract string GetAreaUnlockable(Area _area);
	public abstract List<Item> GetAreaPrice(Area _area, List<Item> _customPrice);
	public abstract List<Item> GetAreaReward(Area _area, List<Item> _customReward);
	public abstract int GetAreaUnlockTime(Area _area, int _customTime);
}

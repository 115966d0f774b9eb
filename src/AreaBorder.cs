using System.Collections.Generic;
using UnityEngine;

/// <summary>A border piece or tag of areas: its children show per Mode; AreaManager removes it once all its areas are open.</summary>
public class AreaBorder : MonoBehaviour
{
	public enum ShowMode { ShowWhenOpenable }

	IList<Area> dependencies = new Area[0];
	ShowMode mode;

	/// <summary>Setting either one refreshes the children at once.</summary>
	public IList<Area> Dependencies
	{
		get { return dependencies; }
		set { dependencies = value; Refresh(); }
	}

	public ShowMode Mode
	{
		get { return mode; }
		set { mode = value; Refresh(); }
	}

	void Awake()
	{
		Area.OnGlobalUnlocked += OnUnlocked;
		Area.OnTimerBegin += Refresh;
		Area.OnTimerEnd += Refresh;
		AreaManager.OnAreasApplied += Refresh;
	}

	void OnDestroy()
	{
		Area.OnGlobalUnlocked -= OnUnlocked;
		Area.OnTimerBegin -= Refresh;
		Area.OnTimerEnd -= Refresh;
		AreaManager.OnAreasApplied -= Refresh;
	}

	void OnUnlocked(Area _area, bool _unlocked)
	{
		Refresh();
	}

	void Refresh(Area _area)
	{
		Refresh();
	}

	void Refresh()
	{
		bool show = false;
		foreach (var area in dependencies)
			show = show || area.EnabledForOpen;
		foreach (Transform child in transform)
			child.gameObject.SetActive(show);
	}
}

/// <summary>A fence piece that ZoneBorderFiller lays along a border.</summary>
public class ZoneBorderElement : MonoBehaviour
{
}

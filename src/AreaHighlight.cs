using System.Collections.Generic;
using UnityEngine;

/// <summary>Marks the ground boxes of the selected area: one child mark per box, spare marks hidden.</summary>
public class AreaHighlight : MonoBehaviour
{
	public static AreaHighlight instance;

	readonly List<GameObject> marks = new List<GameObject>();

	void Awake()
	{
		instance = this;
	}

	public void ShowHighlight(List<Bounds> _nodes)
	{
		for (int i = 0; i < _nodes.Count; i++)
		{
			// When i reaches marks.Count a new mark is made, so marks grow only to the largest box
			// count seen and are reused afterwards.
			if (i == marks.Count)
			{
				var mark = new GameObject("mark");
				mark.transform.SetParent(transform, false);
				marks.Add(mark);
			}
			marks[i].transform.position = _nodes[i].center;
			// Y scale stays 1: only the box's ground footprint (x and z) is drawn.
			marks[i].transform.localScale = new Vector3(_nodes[i].size.x, 1f, _nodes[i].size.z);
			marks[i].SetActive(true);
		}
		for (int i = _nodes.Count; i < marks.Count; i++)
			marks[i].SetActive(false);
	}

	public void HideHighlight()
	{
		ShowHighlight(new List<Bounds>());
	}
}

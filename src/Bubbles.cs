using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Map bubbles: each sits in a named BubbleGroup child of a node Transform ("dlg" dialogs, "ind" indicators, "icon" notes).</summary>
public static class Bubbles
{
	/// <summary>The name a hidden group takes, so it is no longer found while it waits to be destroyed.</summary>
	const string Gone = "~";

	static List<BubbleGroup> Groups(Transform _node, string _group)
	{
		var list = new List<BubbleGroup>();
		for (int i = 0; _node != null && i < _node.childCount; i++)
		{
			var g = _node.GetChild(i).GetComponent<BubbleGroup>();
			if (g != null && g.gameObject.name != Gone && (_group == null || g.gameObject.name == _group)) list.Add(g);
		}
		return list;
	}

	public static BubbleGroup Get(Transform _node, string _group)
	{
		var list = Groups(_node, _group);
		return list.Count > 0 ? list[0] : null;
	}

	public static List<T> GetBubbles<T>(Transform _node) where T : Bubble
	{
		var list = new List<T>();
		foreach (var g in Groups(_node, null)) list.AddRange(g.GetBubbles<T>());
		return list;
	}

	/// <summary>An active copy of a bubble prefab, at the scene root until shown.</summary>
	public static Bubble BPrefab(GameObject _prefab)
	{
		GameObject copy = Object.Instantiate(_prefab);
		copy.SetActive(true);
		return copy.GetComponent<Bubble>();
	}

	public static void ShowCustom(Transform _node, string _group, params Bubble[] _bubbles)
	{
		ShowCustom(_node, _group, 1f, _bubbles);
	}

	/// <summary>Replaces the node's group with a new one holding the bubbles in a row, _spacing apart, centred on the node.</summary>
	public static void ShowCustom(Transform _node, string _group, float _spacing, params Bubble[] _bubbles)
	{
		Hide(_node, _group);
		var group = new GameObject(_group).AddComponent<BubbleGroup>();
		group.transform.SetParent(_node, false);
		group.bubbles = _bubbles;
		for (int i = 0; i < _bubbles.Length; i++)
		{
			Transform t = _bubbles[i].transform;
			t.SetParent(group.transform, false);
			t.localPosition = Vector3.right * (_spacing * (i - (_bubbles.Length - 1) * 0.5f));
			_bubbles[i].Owner = group;
			_bubbles[i].SetRotation(0);
		}
	}

	public static void Hide(BubbleGroup _group, float _delay)
	{
		if (_group == null) return;
		_group.gameObject.name = Gone;
		if (_delay > 0 && _group.gameObject.activeInHierarchy) _group.StartCoroutine(DestroyLater(_group.gameObject, _delay));
		else Object.Destroy(_group.gameObject);
	}

	static IEnumerator DestroyLater(GameObject _group, float _delay)
	{
		yield return new WaitForSeconds(_delay);
		Object.Destroy(_group);
	}

	public static void Hide(Transform _node, string _group)
	{
		Hide(Get(_node, _group), 0);
	}

	public static void HideAll(Transform _node)
	{
		foreach (var g in Groups(_node, null)) Hide(g, 0);
	}

	public static void StopNodeRoutines(Transform _node)
	{
		var n = _node.GetComponent<BubbleNode>();
		if (n != null) n.StopAllCoroutines();
	}

	/// <summary>A tappable icon bubble (no onClick: the tap goes to the map object above it).</summary>
	public static IconBubble BDrop(Sprite _icon)
	{
		var g = new GameObject("drop");
		g.AddComponent<SpriteRenderer>();
		g.AddComponent<BoxCollider>().size = Vector3.one;
		var b = g.AddComponent<IconBubble>();
		b.Icon = _icon;
		return b;
	}

	/// <summary>The idle marker over a factory without work.</summary>
	public static Bubble BZzz()
	{
		var b = BDrop(null);
		b.gameObject.name = "zzz";
		return b;
	}

	public static void ShowIcon(Transform _node, Sprite _icon, float _seconds)
	{
		ShowCustom(_node, "icon", BDrop(_icon));
		Hide(Get(_node, "icon"), _seconds);
	}
}

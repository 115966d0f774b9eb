/*
 * Extension helpers on delegates, sequences, dictionaries, arrays, enums, plain objects and Unity
 * types; none of them share state. The null-conditional Execute forms make raising an event with
 * no subscribers a no-op, and Cast is what JSON lookups use to convert stored values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// Extension methods the game calls without naming their class.
public static class ActionExtensions
{
	public static void Execute(this Action a) => a?.Invoke();
	public static void Execute<T>(this Action<T> a, T x) => a?.Invoke(x);
	public static void Execute<T1, T2>(this Action<T1, T2> a, T1 x, T2 y) => a?.Invoke(x, y);
	public static void Execute<T1, T2, T3>(this Action<T1, T2, T3> a, T1 x, T2 y, T3 z) => a?.Invoke(x, y, z);
}

public static class SequenceExtensions
{
	/// <summary>
	/// Returns the first element, or default(T) for an empty sequence, rather than throwing.
	/// </summary>
	public static T First<T>(this IEnumerable<T> s)
	{
		foreach (var x in s) return x;
		return default;
	}

	/// <summary>
	/// Skips elements that are not T. For [1, "a"] with T as string it returns "a"; with no match
	/// it returns the fallback.
	/// </summary>
	public static T First<T>(this IEnumerable s, T fallback) where T : class
	{
		foreach (var x in s)
			if (x is T t) return t;
		return fallback;
	}

	/// <summary>
	/// A negative or out-of-range index gives default instead of throwing; with no index it reads
	/// element 0.
	/// </summary>
	public static T Get<T>(this IList<T> l, int i = 0) => i >= 0 && i < l.Count ? l[i] : default;

	public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> s)
	{
		var l = new List<T>(s);
		// Fisher–Yates shuffle over a copy, so the source is left unchanged. Each i swaps with a
		// random j in 0..i, because the int Range upper bound is exclusive.
		for (int i = l.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(l[i], l[j]) = (l[j], l[i]);
		}
		return l;
	}

	public static List<T> ToList<T>(this IEnumerable<T> s) => new List<T>(s);

	public static bool Contains<T>(this IEnumerable<T> s, Func<T, bool> p)
	{
		foreach (var x in s)
			if (p(x)) return true;
		return false;
	}

	/// <summary>
	/// Adds the key or overwrites its value, where Add would throw on a duplicate.
	/// </summary>
	public static void Replace<K, V>(this IDictionary<K, V> d, K k, V v) => d[k] = v;

	public static V GetOrDefault<K, V>(this IDictionary<K, V> d, K k, V fallback = default) => d.TryGetValue(k, out var v) ? v : fallback;

	public static bool IsInRange<T>(this T[] a, int i) => i >= 0 && i < a.Length;

	/// <summary>
	/// Indexes past either end give the nearest element: for {1, 2, 3}, -1 gives 1 and 7 gives 3.
	/// An empty array gives default.
	/// </summary>
	public static T GetClamped<T>(this T[] a, int i) => a.Length == 0 ? default : a[Mathf.Clamp(i, 0, a.Length - 1)];

	public static bool HasFlagUnsafe<T>(this T v, T flag) where T : struct, Enum
	{
		// Every bit of flag must be set in v, so a zero flag always counts as present.
		long f = Convert.ToInt64(flag);
		return (Convert.ToInt64(v) & f) == f;
	}

	/// Converts a stored JSON value (number, bool, string) to T; null or unconvertible gives the fallback.
	public static T Cast<T>(this object v, T fallback)
	{
		// An exact type match is returned as is. Other values go through Convert with the
		// invariant culture, so an Int64 of 5 casts to int 5 and "1.5" to double 1.5; a failed
		// conversion returns the fallback.
		if (v is T t) return t;
		if (v == null) return fallback;
		try { return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture); }
		catch { return fallback; }
	}
}

public static class UnityExtensions
{
	public static Vector3 SetY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);

	public static Vector3 Sign(this Vector3 v) => new Vector3(Mathf.Sign(v.x), Mathf.Sign(v.y), Mathf.Sign(v.z));

	/// The pointer in the camera's viewport units (0..1).
	public static Vector3 MouseViewport(this Camera c)
	{
		var m = Input.mousePosition;
		// Divides by the camera's pixel size: a pointer at (480, 270) on a 960×540 camera gives
		// (0.5, 0.5).
		return new Vector3(m.x / c.pixelWidth, m.y / c.pixelHeight, 0);
	}

	public static GameObject FindChildGameObject(this GameObject g, string name)
	{
		var t = g.transform.Find(name);
		return t ? t.gameObject : null;
	}

	public static BubbleNode GetBubbleNodeMono(this Transform t)
	{
		var n = t.GetComponent<BubbleNode>();
		// Adds a BubbleNode when the transform has none, so the result is never null.
		return n ? n : t.gameObject.AddComponent<BubbleNode>();
	}

	/// <summary>
	/// Starts nothing and returns null when the behaviour is destroyed or inactive in the
	/// hierarchy, where Unity does not run coroutines.
	/// </summary>
	public static Coroutine StartCoroutineSafe(this MonoBehaviour m, IEnumerator r) => m && m.gameObject.activeInHierarchy ? m.StartCoroutine(r) : null;

	public static void StopCoroutine(this MonoBehaviour m, ref Coroutine r)
	{
		if (r != null) m.StopCoroutine(r);
		// Clears the caller's handle even when nothing was running, so later null checks stay
		// accurate.
		r = null;
	}

	public static void CallTimeout(this MonoBehaviour m, Action a, float sec) => m.StartCoroutine(Timeout(a, sec));

	static IEnumerator Timeout(Action a, float sec)
	{
		// Waits in scaled time. Stopping the behaviour's coroutines before then cancels the
		// action.
		yield return new WaitForSeconds(sec);
		a();
	}
}

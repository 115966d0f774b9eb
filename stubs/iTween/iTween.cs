// Stand-in for the iTween tweening plugin: plain, it moves an object along a path in the engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// A running tween is this component on the moved object, so the engine's Update drives it.
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInOutSine
	}

	Vector3[] points;
	float length, time, elapsed, lookTime;
	bool orient;
	EaseType ease;
	string onComplete;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	/// Moves from the current position through the "path" nodes (Transform[]) in "time" seconds.
	public static void MoveTo(GameObject target, Hashtable args)
	{
		var nodes = new List<Vector3> { target.transform.position };
		foreach (var t in (Transform[])args["path"])
			nodes.Add(t.position);
		var tween = target.AddComponent<iTween>();
		tween.points = nodes.ToArray();
		for (int i = 1; i < nodes.Count; i++)
			tween.length += Vector3.Distance(nodes[i - 1], nodes[i]);
		tween.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tween.orient = args["orienttopath"] is bool o && o;
		tween.lookTime = args.ContainsKey("looktime") ? Convert.ToSingle(args["looktime"]) : 0f;
		tween.ease = args["easetype"] is EaseType e ? e : EaseType.linear;
		tween.onComplete = args["oncomplete"] as string;
	}

	/// Ends every tween running on the object; its oncomplete is not sent.
	public static void Stop(GameObject target)
	{
		foreach (var tween in target.GetComponents<iTween>())
		{
			tween.enabled = false;
			Destroy(tween);
		}
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = time > 0 ? Mathf.Clamp01(elapsed / time) : 1f;
		if (ease == EaseType.easeInOutSine)
			t = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * t);
		Vector3 before = transform.position;
		transform.position = PointAt(t * length);
		Vector3 step = transform.position - before;
		if (orient && step.sqrMagnitude > 0f)
		{
			Quaternion look = Quaternion.LookRotation(step);
			transform.rotation = lookTime > 0f ? Quaternion.Slerp(transform.rotation, look, Time.deltaTime / lookTime) : look;
		}
		if (elapsed < time)
			return;
		enabled = false;
		Destroy(this);
		if (!string.IsNullOrEmpty(onComplete))
			gameObject.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
	}

	Vector3 PointAt(float distance)
	{
		for (int i = 1; i < points.Length; i++)
		{
			float d = Vector3.Distance(points[i - 1], points[i]);
			if (distance <= d && d > 0f)
				return Vector3.Lerp(points[i - 1], points[i], distance / d);
			distance -= d;
		}
		return points[points.Length - 1];
	}
}

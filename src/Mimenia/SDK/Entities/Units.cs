using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mimenia.SDK.Entities
{
	/// <summary>A round spot on the ground.</summary>
	[Serializable]
	public class PathPoint
	{
		public Vector3 center;
		public float radius = 1;

		public Vector3 GetRandomPoint()
		{
			float a = Random.Range(0, 2 * Mathf.PI), d = Random.Range(0, radius);
			return center + new Vector3(Mathf.Cos(a) * d, 0, Mathf.Sin(a) * d);
		}

		public bool Overlaps(Vector3 p) => (p.SetY(center.y) - center).magnitude <= radius + 0.01f;
	}

	[Serializable]
	public class PathEntry
	{
		public PathPoint Point;
		public int Weight = 1;
	}

	/// <summary>The spots a unit walks between, picked by weight.</summary>
	[Serializable]
	public class UnitPath
	{
		public List<PathEntry> points = new List<PathEntry>();

		public PathPoint GetFirst() => points[0].Point;

		public PathPoint GetOverlapping(Vector3 world) => points.Find(e => e.Point.Overlaps(world))?.Point;

		public PathEntry GetRandom()
		{
			int w = 0;
			foreach (var e in points) w += e.Weight;
			w = Random.Range(0, w);
			foreach (var e in points) if ((w -= e.Weight) < 0) return e;
			return null;
		}
	}

	/// <summary>Walks its object around a path over frames: to a random place in a spot, onStop, a rest, then the next spot.</summary>
	public class Unit : MonoBehaviour
	{
		public float Speed = 2, Rest = 3;
		public UnitAppearance appearance;
		public Action<Unit> onStop;
		UnitPath path;
		Vector3 target;
		bool walking;
		float rest;

		public void InitManual()
		{
			if (!appearance) appearance = GetComponent<UnitAppearance>();
		}

		public void MoveAround(UnitPath p, PathPoint start = null)
		{
			path = p;
			enabled = true;
			GoTo(start ?? p.GetRandom().Point);
		}

		void GoTo(PathPoint p)
		{
			target = p.GetRandomPoint();
			walking = true;
		}

		/// <summary>Stands where it is until moved again.</summary>
		public void StopWalking()
		{
			walking = false;
			path = null;
		}

		/// <summary>Stands and stays off until moved again.</summary>
		public void Stop()
		{
			StopWalking();
			enabled = false;
		}

		void Update()
		{
			if (walking)
			{
				transform.position = Vector3.MoveTowards(transform.position, target, Speed * Time.deltaTime);
				if ((transform.position - target).sqrMagnitude > 0) return;
				walking = false;
				rest = Rest;
				onStop.Execute(this);
			}
			else if (path != null && (rest -= Time.deltaTime) <= 0) GoTo(path.GetRandom().Point);
		}
	}

	/// <summary>A unit's look: its Animator loops idle animations or plays a custom one.</summary>
	public class UnitAppearance : MonoBehaviour
	{
		public string[] Idles = { "Idle" };
		public float IdleTime = 3;

		/// <summary>Stops r on host, then runs a's idle loop there (a may be null: nothing runs).</summary>
		public static void StartAnimationLoop(UnitAppearance a, MonoBehaviour host, ref Coroutine r)
		{
			host.StopCoroutine(ref r);
			if (a) r = host.StartCoroutine(a.Loop());
		}

		IEnumerator Loop()
		{
			while (true)
			{
				Play(Idles[Random.Range(0, Idles.Length)]);
				yield return new WaitForSeconds(IdleTime);
			}
		}

		/// <summary>backToIdle: the first idle follows once the animation ends.</summary>
		public void PlayCustomAnimation(string name, bool backToIdle)
		{
			var an = Play(name);
			if (backToIdle && an) StartCoroutine(Back(an));
		}

		IEnumerator Back(Animator an)
		{
			yield return null;
			yield return new WaitForSeconds(an.GetCurrentAnimatorStateInfo(0).length);
			Play(Idles[0]);
		}

		Animator Play(string n)
		{
			var an = GetComponentInChildren<Animator>(true);
			if (an) an.Play(n);
			return an;
		}
	}
}

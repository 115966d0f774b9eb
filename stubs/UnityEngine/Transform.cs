// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// Place in the hierarchy: local position, rotation and scale under a parent.
	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized] internal Transform par;
		[System.NonSerialized] internal List<Transform> kids = new();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		public Transform parent => par;
		public int childCount => kids.Count;
		public Transform GetChild(int i) => kids[i];
		public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == par) return;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			var was = go.activeInHierarchy;
			par?.kids.Remove(this);
			par = p;
			p?.kids.Add(this);
			if (worldPositionStays)
			{
				position = wp; rotation = wr;
				var s = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(ws.x / s.x, ws.y / s.y, ws.z / s.z);
			}
			if (was != go.activeInHierarchy) go.Flip(!was);
		}

		/// <summary>
		/// On a root transform (no parent) both sibling calls do nothing here, whereas Unity
		/// reorders root objects among the scene's roots.
		/// </summary>
		public void SetAsFirstSibling() { par?.kids.Remove(this); par?.kids.Insert(0, this); }
		public void SetAsLastSibling() { par?.kids.Remove(this); par?.kids.Add(this); }

		public Transform Find(string n)
		{
			var t = this;
			foreach (var p in n.Split('/'))
			{
				Transform f = null;
				foreach (var k in t.kids) if (k.name == p) { f = k; break; }
				if ((t = f) == null) return null;
			}
			return t;
		}

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 position { get => par == null ? lp : par.TransformPoint(lp); set => lp = par == null ? value : par.InverseTransformPoint(value); }
		public Quaternion rotation { get => par == null ? lr : par.rotation * lr; set => lr = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		public Vector3 lossyScale => par == null ? ls : Vector3.Scale(par.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Matrix4x4 localToWorldMatrix => par == null ? Matrix4x4.TRS(lp, lr, ls) : par.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);

		public Vector3 TransformPoint(Vector3 p) { p = lp + lr * Vector3.Scale(ls, p); return par == null ? p : par.TransformPoint(p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (par != null) p = par.InverseTransformPoint(p);
			p = Quaternion.Inverse(lr) * (p - lp);
			return new Vector3(p.x / ls.x, p.y / ls.y, p.z / ls.z);
		}
		public void Rotate(float x, float y, float z) => lr *= Quaternion.Euler(x, y, z);
	}

	/// A Transform with a rectangle for the UI; every GameObject here has one.
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), pivot = new(0.5f, 0.5f), sizeDelta = new(100, 100);
		/// <summary>
		/// anchoredPosition here is just the x and y of localPosition, with anchors and the
		/// parent's rectangle ignored; in Unity it is measured from the anchors' reference point,
		/// so the two agree only when that point sits on the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		Vector2 size => parent is RectTransform p && anchorMin != anchorMax ? Vector2.Scale(p.size, anchorMax - anchorMin) + sizeDelta : sizeDelta;
		public Rect rect => new(-Vector2.Scale(pivot, size), size);
		/// The rectangle on the screen: its corners in the world (pixels on an overlay canvas), or seen through cam.
		internal Rect OnScreen(Camera cam)
		{
			var r = rect;
			var c = new[] { r.min, new Vector2(r.xMin, r.yMax), r.max, new Vector2(r.xMax, r.yMin) }
				.Select(p => cam == null ? TransformPoint(p) : cam.WorldToScreenPoint(TransformPoint(p))).ToArray();
			var a = Vector3.Min(Vector3.Min(c[0], c[1]), Vector3.Min(c[2], c[3]));
			var b = Vector3.Max(Vector3.Max(c[0], c[1]), Vector3.Max(c[2], c[3]));
			return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System.Collections.Generic;
using System.Linq;
using S = System.MathF;

namespace UnityEngine
{
	/// A view into the world with a real perspective or orthographic projection from its transform.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60, orthographicSize = 5, nearClipPlane = 0.3f;
		public bool orthographic;
		public static Camera main => GameObject.all.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public float aspect => pixelWidth / (float)pixelHeight;
		Vector2 Half => orthographic ? new(orthographicSize * aspect, orthographicSize) : new Vector2(aspect, 1) * S.Tan(fieldOfView * Mathf.Deg2Rad / 2);

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			var d = orthographic ? 1 : v.z;
			return new Vector3((v.x / d / Half.x + 1) / 2, (v.y / d / Half.y + 1) / 2, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			var d = orthographic ? 1 : p.z;
			var v = new Vector3((p.x * 2 - 1) * Half.x * d, (p.y * 2 - 1) * Half.y * d, p.z);
			return transform.position + transform.rotation * v;
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new(v.x * pixelWidth, v.y * pixelHeight, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new(p.x / pixelWidth, p.y / pixelHeight, p.z));
		public Vector3 ScreenToViewportPoint(Vector3 p) => new(p.x / pixelWidth, p.y / pixelHeight, p.z);
		public Ray ViewportPointToRay(Vector3 p)
		{
			var a = ViewportToWorldPoint(new(p.x, p.y, nearClipPlane));
			return new Ray(a, orthographic ? transform.forward : a - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public Collider collider;
		public Transform transform => collider?.transform;
	}

	/// A shape that Physics.Raycast hits through its world bounds.
	public class Collider : Behaviour
	{
		public virtual Bounds bounds => new(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center, size = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size / 2, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
				return b;
			}
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		public static bool Raycast(Ray r, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hit = default;
			var best = maxDistance;
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (layerMask & 1 << c.gameObject.layer) != 0 && c.bounds.IntersectRay(r, out var d) && d <= best)
				{
					best = d;
					hit = new RaycastHit { collider = c, distance = d, point = r.GetPoint(d) };
				}
			return hit.collider != null;
		}
	}

	public static class SortingLayer
	{
		static readonly List<string> names = new() { "Default" };
		public static int NameToID(string n) { if (!names.Contains(n)) names.Add(n); return names.IndexOf(n); }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// A blank placeholder image: keeps its size and the bytes it was loaded from.
	public class Texture2D : Texture
	{
		public Texture2D(int w, int h) { width = w; height = h; }
		public bool LoadImage(byte[] b)
		{
			if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') return false;
			width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
			height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
	}

	/// Something drawn: holds the state it is told and draws nothing.
	public class Renderer : Behaviour
	{
		public int sortingLayerID, sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	/// Emits nothing visible: it is only playing or stopped.
	public class ParticleSystem : Component
	{
		[System.NonSerialized] bool playing;
		public bool playOnAwake = true;
		public bool isPlaying => playing;
		void Awake() => playing = playOnAwake;
		public void Play(bool withChildren = true) => Each(withChildren, p => p.playing = true);
		public void Stop(bool withChildren = true) => Each(withChildren, p => p.playing = false);
		void Each(bool kids, System.Action<ParticleSystem> a) { foreach (var p in kids ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) a(p); }
	}
}

namespace UnityEngine.Rendering
{
	public class SortingGroup : Behaviour
	{
		public int sortingLayerID, sortingOrder;
	}
}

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
		/// Half the view's width and height at distance 1 (perspective) or in world units (orthographic).
		Vector2 Half
		{
			get
			{
				var aspect = pixelWidth / (float)pixelHeight;
				return orthographic ? new(orthographicSize * aspect, orthographicSize) : new Vector2(aspect, 1) * S.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			var d = orthographic ? 1 : v.z;
			return new Vector3((v.x / d / Half.x + 1) / 2 * pixelWidth, (v.y / d / Half.y + 1) / 2 * pixelHeight, v.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var d = orthographic ? 1 : p.z;
			var v = new Vector3((p.x / pixelWidth * 2 - 1) * Half.x * d, (p.y / pixelHeight * 2 - 1) * Half.y * d, p.z);
			return transform.position + transform.rotation * v;
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			var a = ScreenToWorldPoint(new(p.x, p.y, nearClipPlane));
			return new Ray(a, orthographic ? transform.forward : a - transform.position);
		}
	}

	public struct RaycastHit
	{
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
					hit = new RaycastHit { collider = c };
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
		public int width { get; protected set; }
	}

	/// A blank placeholder image: keeps the width read from the PNG it was loaded from.
	public class Texture2D : Texture
	{
		public Texture2D(int w, int h) => width = w;
		public bool LoadImage(byte[] b)
		{
			if (b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') return false;
			width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
			return true;
		}
	}

	public class Sprite : Object { }

	/// Something drawn: holds the state it is told and draws nothing.
	public class Renderer : Behaviour
	{
		public int sortingLayerID;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	/// Emits nothing visible: it is only playing or stopped.
	public class ParticleSystem : Component
	{
		[System.NonSerialized] bool playing;
		public bool isPlaying => playing;
		void Awake() => playing = true;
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

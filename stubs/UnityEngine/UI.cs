// Stand-in for the Unity engine (UnityEngine, .UI, .EventSystems, .Events): plain, so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	/// Root of a UI tree; in screen-space overlay a world unit is a pixel and the canvas covers the screen; in world space it is hit through the main camera.
	public class Canvas : Behaviour
	{
		public float scaleFactor = 1;
		public RenderMode renderMode;

		void Awake()
		{
			if (renderMode != RenderMode.ScreenSpaceOverlay) return;
			var r = (RectTransform)transform;
			r.sizeDelta = new Vector2(Screen.width, Screen.height);
			r.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
		}
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 p) => cam == null ? p : cam.WorldToScreenPoint(p);
		public static bool ScreenPointToLocalPointInRectangle(RectTransform r, Vector2 s, Camera cam, out Vector2 local)
		{
			var w = new Vector3(s.x, s.y, r.position.z);
			local = default;
			if (cam != null)
			{
				var ray = cam.ScreenPointToRay(s);
				var d = Vector3.Dot(ray.direction, r.forward);
				if (Mathf.Abs(d) < 1e-6f) return false;
				w = ray.GetPoint(Vector3.Dot(r.position - ray.origin, r.forward) / d);
			}
			local = r.InverseTransformPoint(w);
			return true;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	/// Listeners added at run time (not copied by Instantiate), then the persistent calls set in the editor (copied, pointed at the copy).
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> l = new();
		[SerializeField] internal List<PersistentCall> calls = new();
		public void AddListener(UnityAction a) => l.Add(a);
		public void RemoveAllListeners() => l.Clear();
		public void Invoke()
		{
			foreach (var a in l.ToArray()) a();
			foreach (var c in calls.ToArray()) c.method.Invoke(c.target, null);
		}
	}

	[Serializable]
	internal class PersistentCall
	{
		public Object target;
		public System.Reflection.MethodInfo method;
	}
}

namespace UnityEditor.Events
{
	/// The editor's way to wire an event to a method of an object in the scene or prefab.
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent e, UnityAction a) =>
			e.calls.Add(new PersistentCall { target = (UnityEngine.Object)a.Target, method = a.Method });
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position;
		public bool eligibleForClick;
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	/// Finds the UI graphics under a screen point; made on first use when the scene has none.
	public class EventSystem : MonoBehaviour
	{
		static EventSystem cur;
		public static EventSystem current => cur ? cur : cur = new GameObject("EventSystem").AddComponent<EventSystem>();
		void OnEnable() => cur = this;

		/// The topmost first: overlay canvases over world-space ones, and later in the hierarchy over earlier.
		public void RaycastAll(PointerEventData e, List<RaycastResult> results)
		{
			var hits = GameObject.all.Where(g => g.transform.parent == null).SelectMany(g => g.GetComponentsInChildren<Graphic>())
				.Where(g => g.enabled && g.raycastTarget && Open(g.transform) && g.rectTransform.OnScreen(World(g) ? Camera.main : null).Contains(e.position)).Reverse().OrderBy(World);
			results.AddRange(hits.Select(g => new RaycastResult { gameObject = g.gameObject }));
		}
		static bool World(Graphic g) => g.GetComponentInParent<Canvas>().renderMode == RenderMode.WorldSpace;
		// Only graphics on a canvas are drawn and hit; a disabled raycaster on the way up blocks them.
		static bool Open(Transform t) => t.GetComponentInParent<Canvas>() && t.GetComponentInParent<GraphicRaycaster>() is not { enabled: false };
	}
}

namespace UnityEngine.UI
{
	/// Something drawn on a canvas that pointer raycasts can hit.
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class RawImage : Graphic
	{
		public Texture texture;
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new();
		public ButtonClickedEvent onClick => m_OnClick;
		public void OnPointerClick(PointerEventData e) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
	}

	public class GraphicRaycaster : MonoBehaviour { }
}

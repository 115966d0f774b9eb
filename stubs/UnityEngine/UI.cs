// Stand-in for the Unity engine (UnityEngine, .UI, .EventSystems, .Events): plain, so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
	/// Root of a UI tree; in screen-space overlay a world unit is a pixel.
	public class Canvas : Behaviour
	{
		public float scaleFactor = 1;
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

	/// Listeners added at run time (not copied by Instantiate).
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> l = new();
		public void AddListener(UnityAction a) => l.Add(a);
		public void RemoveAllListeners() => l.Clear();
		public void Invoke() { foreach (var a in l.ToArray()) a(); }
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

		public void RaycastAll(PointerEventData e, List<RaycastResult> results)
		{
			var hits = GameObject.all.Where(g => g.transform.parent == null).SelectMany(g => g.GetComponentsInChildren<Graphic>())
				.Where(g => g.enabled && Open(g.transform) && g.rectTransform.screen.Contains(e.position)).Reverse();
			results.AddRange(hits.Select(g => new RaycastResult { gameObject = g.gameObject }));
		}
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
		public ButtonClickedEvent onClick { get; } = new();
		public void OnPointerClick(PointerEventData e) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
	}

	public class GraphicRaycaster : MonoBehaviour { }
}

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
	public delegate void UnityAction<T0>(T0 a);

	/// Listeners added at run time (not copied by Instantiate).
	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] readonly List<UnityAction> l = new();
		public void AddListener(UnityAction a) => l.Add(a);
		public void RemoveListener(UnityAction a) => l.Remove(a);
		public void RemoveAllListeners() => l.Clear();
		public void Invoke() { foreach (var a in l.ToArray()) a(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[NonSerialized] readonly List<UnityAction<T0>> l = new();
		public void AddListener(UnityAction<T0> a) => l.Add(a);
		public void RemoveListener(UnityAction<T0> a) => l.Remove(a);
		public void RemoveAllListeners() => l.Clear();
		public void Invoke(T0 v) { foreach (var a in l.ToArray()) a(v); }
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }

	public class UIBehaviour : MonoBehaviour
	{
		public bool IsActive() => isActiveAndEnabled;
	}

	public class PointerEventData
	{
		public readonly EventSystem eventSystem;
		public PointerEventData(EventSystem s) => eventSystem = s;
		public Vector2 position;
		public bool eligibleForClick;
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public int index;
	}

	/// Finds the UI graphics under a screen point; made on first use when the scene has none.
	public class EventSystem : UIBehaviour
	{
		static EventSystem cur;
		public static EventSystem current { get => cur ? cur : cur = new GameObject("EventSystem").AddComponent<EventSystem>(); set => cur = value; }
		void OnEnable() => cur = this;

		public void RaycastAll(PointerEventData e, List<RaycastResult> results)
		{
			var hits = GameObject.all.Where(g => g.transform.parent == null).SelectMany(g => g.GetComponentsInChildren<Graphic>())
				.Where(g => g.raycastTarget && g.enabled && Open(g.transform) && g.rectTransform.screen.Contains(e.position)).Reverse().ToList();
			results.AddRange(hits.Select((g, i) => new RaycastResult { gameObject = g.gameObject, index = i }));
		}
		static bool Open(Transform t) => t.GetComponentInParent<GraphicRaycaster>() is not { enabled: false };
	}

	public class BaseRaycaster : UIBehaviour { }
}

namespace UnityEngine.UI
{
	/// Something drawn on a canvas that pointer raycasts can hit.
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform => (RectTransform)transform;
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		[SerializeField] ButtonClickedEvent m_OnClick = new();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
		public void OnPointerClick(PointerEventData e) { if (IsActive() && interactable) onClick.Invoke(); }
	}

	public class GraphicRaycaster : BaseRaycaster { }
}

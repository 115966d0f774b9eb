using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>The main camera: follows, shows and zooms over the map, turns taps into click events and keeps input restrictions.</summary>
public class GameCamera : MonoBehaviour
{
	public enum ZoomLevel { Default }

	[Flags]
	public enum Restrictions { None = 0, Clicks = 1 }

	public static GameCamera instance;
	public static Transform Transform { get { return instance.transform; } }

	public static event Action<Transform> OnClick;
	public static event Action<List<RaycastResult>, PointerEventData> OnClickUI;
	public static event Action OnEmptyClick;

	static readonly Dictionary<object, (Restrictions restrictions, Action onBlocked, GameObject[] allowed)> locks = new Dictionary<object, (Restrictions, Action, GameObject[])>();

	public Camera camera;
	public float zoom = 0.5f, BubbleScale = 1;

	[Tooltip("Height over the focus (orthographic: view size) at zoom 0 and at zoom 1")]
	public float NearSize = 10, FarSize = 40;

	[Tooltip("Zoom of each ZoomLevel")]
	public float[] ZoomLevels = { 0.5f };

	[Tooltip("Largest move in pixels from press to release that is still a tap")]
	public float TapDistance = 20;

	Transform follow;
	Vector3 focus, pressPoint;

	void Awake()
	{
		instance = this;
		if (camera == null) camera = GetComponent<Camera>();
		focus = Ground(new Ray(transform.position, transform.forward));
		Place();
	}

	void OnDestroy()
	{
		locks.Clear();
	}

	public void Follow(Transform _target)
	{
		follow = _target;
	}

	public void StopFollow()
	{
		follow = null;
	}

	/// <summary>Stops following and centres the camera on the point, at the given zoom if any.</summary>
	public void Show(Vector3 _position, float? _zoom)
	{
		follow = null;
		focus = _position;
		if (_zoom.HasValue) zoom = _zoom.Value;
		Place();
	}

	public void Zoom(float _zoom)
	{
		zoom = _zoom;
		Place();
	}

	public void Zoom(ZoomLevel _level)
	{
		Zoom(ZoomLevels[(int)_level]);
	}

	/// <summary>The ground point (y = 0) under the pointer.</summary>
	public Vector3 ScreenPointToNavCoord()
	{
		return Ground(camera.ScreenPointToRay(Input.mousePosition));
	}

	/// <summary>The restrictions owned by the key, and objects that stay clickable while clicks are restricted; onBlocked runs on a refused tap.</summary>
	public static void Allow(object _key, Restrictions _restrictions, Action _onBlocked, GameObject[] _allowed)
	{
		locks[_key] = (_restrictions, _onBlocked, _allowed);
	}

	public static void Disallow(object _key)
	{
		locks.Remove(_key);
	}

	public static Restrictions GetRestrictions()
	{
		var r = Restrictions.None;
		foreach (var l in locks.Values) r |= l.restrictions;
		return r;
	}

	static bool IsAllowed(Transform _t)
	{
		for (; _t != null; _t = _t.parent)
			foreach (var l in locks.Values)
				if (l.allowed != null && Array.IndexOf(l.allowed, _t.gameObject) >= 0) return true;
		return false;
	}

	static Vector3 Ground(Ray _ray)
	{
		Vector3 d = _ray.direction;
		return _ray.origin - d * (d.y < 0 ? _ray.origin.y / d.y : 0);
	}

	/// <summary>Keeps the camera's angle and puts it over the focus at the height the zoom gives.</summary>
	void Place()
	{
		float size = NearSize + (FarSize - NearSize) * zoom;
		if (camera.orthographic)
		{
			camera.orthographicSize = size;
			size = FarSize;
		}
		Vector3 f = transform.forward;
		transform.position = focus - f * (f.y < -0.01f ? size / -f.y : size);
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0)) pressPoint = Input.mousePosition;
		if (Input.GetMouseButtonUp(0) && (Input.mousePosition - pressPoint).magnitude <= TapDistance) Tap(Input.mousePosition);
	}

	void LateUpdate()
	{
		if (follow == null) return;
		focus = follow.position;
		Place();
	}

	/// <summary>The UI is asked first and a UI hit is clicked; otherwise the map object under the point is told OnTap.</summary>
	void Tap(Vector3 _point)
	{
		var data = new PointerEventData(EventSystem.current) { position = _point, eligibleForClick = true };
		var ui = new List<RaycastResult>();
		EventSystem.current.RaycastAll(data, ui);
		Transform hit = ui.Count > 0 ? ui[0].gameObject.transform
			: Physics.Raycast(camera.ScreenPointToRay(_point), out RaycastHit h) ? h.transform : null;

		if ((GetRestrictions() & Restrictions.Clicks) != 0 && !IsAllowed(hit))
		{
			Action blocked = null;
			foreach (var l in locks.Values) blocked += l.onBlocked;
			if (blocked != null) blocked();
			return;
		}

		if (ui.Count > 0)
		{
			Press(hit, data);
			if (OnClickUI != null) OnClickUI(ui, data);
		}
		else if (hit != null)
		{
			if (OnClick != null) OnClick(hit);
			hit.gameObject.SendMessage("OnTap", SendMessageOptions.DontRequireReceiver);
		}
		else if (OnEmptyClick != null) OnEmptyClick();
	}

	/// <summary>Clicks the nearest click handler (such as a button) at or above the hit UI object, as the event system does.</summary>
	static void Press(Transform _t, PointerEventData _data)
	{
		for (; _t != null; _t = _t.parent)
		{
			var handler = _t.GetComponent<IPointerClickHandler>();
			if (handler != null)
			{
				handler.OnPointerClick(_data);
				return;
			}
		}
	}
}

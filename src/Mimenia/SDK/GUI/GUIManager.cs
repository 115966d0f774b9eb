using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// The GUI canvas: makes each window once, opens windows, lays their parts out and runs queued
	/// actions once no window of the kinds asked is open.
	/// </summary>
	public class GUIManager : MonoBehaviour
	{
		/// <summary>
		/// The size of a part, and the step between the cells of the layout's columns.
		/// </summary>
		static readonly Vector2 Cell = new Vector2(200, 30), Step = new Vector2(210, 40);

		public static GUIManager Instance { get; private set; }

		public Canvas Canvas { get; private set; }

		readonly Dictionary<Type, WindowBase> windows = new Dictionary<Type, WindowBase>();
		readonly List<(Action action, bool popups, bool menus, bool manual)> queue = new List<(Action, bool, bool, bool)>();

		void Awake()
		{
			Instance = this;
			Canvas = GetComponent<Canvas>();
		}

		internal void Register(WindowBase w)
		{
			windows[w.GetType()] = w;
		}

		/// <summary>
		/// The single window of type T; the first call makes it under the canvas (see Build), runs its
		/// Awake and leaves it hidden until Open.
		/// </summary>
		public T GetWindow<T>() where T : WindowBase
		{
			if (windows.TryGetValue(typeof(T), out var found) && found)
			{
				return (T)found;
			}

			var w = (T)Make(typeof(T), typeof(T).Name, transform, 0);
			Register(w);
			w.gameObject.SetActive(true);
			if (!w.IsOpened)
			{
				w.gameObject.SetActive(false);
			}

			return w;
		}

		public T OpenWindow<T>() where T : WindowBase
		{
			var w = GetWindow<T>();
			w.Open();
			return w;
		}

		/// <summary>
		/// True while an open window is not left out: a true flag leaves out popups, menus or
		/// ManualCloseOnly windows. The HUD is never counted.
		/// </summary>
		public bool AnyWindowsOpened(bool skipPopups, bool skipMenus, bool skipManualCloseOnly)
		{
			foreach (var w in WindowBase.Opened)
			{
				if (!(skipPopups && w.Settings.HasFlag(WindowSettings.Popup) || skipMenus && w.Settings.HasFlag(WindowSettings.Menu)
				      || skipManualCloseOnly && w.Settings.HasFlag(WindowSettings.ManualCloseOnly)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Queues the action; queued actions run in order, one a frame, each once AnyWindowsOpened with
		/// its flags is false.
		/// </summary>
		public void CallInQueue(Action a, bool skipPopups = false, bool skipMenus = false, bool skipManualCloseOnly = false)
		{
			queue.Add((a, skipPopups, skipMenus, skipManualCloseOnly));
		}

		void Update()
		{
			if (queue.Count == 0 || AnyWindowsOpened(queue[0].popups, queue[0].menus, queue[0].manual))
			{
				return;
			}

			var a = queue[0].action;
			queue.RemoveAt(0);
			a();
		}

		/// <summary>
		/// Puts the parts of the HUD and of each open window in the cells of a column, top down, so
		/// that no two overlap: the HUD's at the left edge, a window's down the middle. A part is a
		/// graphic or a click handler (with what it holds); the shade is left stretched.
		/// </summary>
		void LateUpdate()
		{
			foreach (var w in GetComponentsInChildren<WindowBase>())
			{
				int n = 0;
				Place(w.transform, w.Settings.HasFlag(WindowSettings.Hud) ? Step.x / 2 : Screen.width / 2f, ref n);
			}
		}

		static void Place(Transform parent, float x, ref int n)
		{
			int rows = (int)(Screen.height / Step.y);
			foreach (Transform t in parent)
			{
				if (!t.gameObject.activeSelf || t.GetComponent<WindowBackground>())
				{
					continue;
				}

				if (t.GetComponent<Graphic>() || t.GetComponent<IPointerClickHandler>() != null)
				{
					t.position = new Vector3(x + n / rows * Step.x, Screen.height - (n % rows + 0.5f) * Step.y);
					n++;
				}
				else
				{
					Place(t, x, ref n);
				}
			}
		}

		/// <summary>
		/// Makes the rect fill its parent.
		/// </summary>
		public static void Stretch(Transform t)
		{
			var r = (RectTransform)t;
			r.anchorMin = Vector2.zero;
			r.anchorMax = Vector2.one;
			r.sizeDelta = Vector2.zero;
			r.localPosition = Vector3.zero;
		}

		/// <summary>
		/// Makes the plainest prefab of T: an object with a RectTransform under parent (a window fills
		/// it, any other part takes a cell), T on it (a button with an image to hit), and each null
		/// serialized Component or GameObject field of the game's own components filled with a new
		/// child named after the field (fields named ...Prefab get an inactive one), two levels deep;
		/// then Resources/Inspector/&lt;type&gt; is applied with JsonUtility if present.
		/// </summary>
		public static T Build<T>(string name, Transform parent, bool active = true) where T : Component
		{
			var c = (T)Make(typeof(T), name, parent, 0);
			c.gameObject.SetActive(active);
			return c;
		}

		/// <summary>
		/// The T on c's object, added when missing.
		/// </summary>
		public static T Need<T>(Component c) where T : Component
		{
			var x = c.GetComponent<T>();
			return x ? x : c.gameObject.AddComponent<T>();
		}

		static Component Make(Type type, string name, Transform parent, int depth)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			if (typeof(WindowBase).IsAssignableFrom(type))
			{
				Stretch(go.transform);
			}
			else
			{
				((RectTransform)go.transform).sizeDelta = Cell;
			}

			var c = type.IsAssignableFrom(typeof(RectTransform)) ? go.transform : go.AddComponent(type);
			if (c is Button || c is EnhancedButton)
			{
				Need<Image>(c);
			}

			if (type.Assembly != typeof(GUIManager).Assembly)
			{
				return c;
			}

			for (var t = type; depth < 2 && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var ft = f.FieldType;
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !(f.GetValue(c) as Object)
					    && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract))
					{
						var k = Make(ft == typeof(GameObject) ? typeof(Transform) : ft, f.Name, go.transform, depth + 1);
						k.gameObject.SetActive(!f.Name.EndsWith("Prefab"));
						f.SetValue(c, ft == typeof(GameObject) ? k.gameObject : (object)k);
					}
				}
			}

			DataManager.ApplyInspector(c);
			return c;
		}
	}
}

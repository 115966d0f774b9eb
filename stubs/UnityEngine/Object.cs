// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	/// Base of everything the engine owns; a destroyed one compares equal to null.
	public class Object
	{
		[NonSerialized] internal bool dead;
		[NonSerialized] string _name = "";
		internal static readonly List<(Object o, float t)> doomed = new();

		public virtual string name { get => _name; set => _name = value; }

		static bool Null(Object o) => o is null || o.dead;
		public static bool operator ==(Object a, Object b) => Null(a) || Null(b) ? Null(a) && Null(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Null(o);
		public override bool Equals(object o) => o is Object x ? this == x : o == null && Null(this);
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public static void Destroy(Object o, float t = 0) { if (o) doomed.Add((o, Time.time + t)); }
		public static void DestroyImmediate(Object o, bool allowAssets = false) { if (o) o.Kill(); }
		/// <summary>
		/// Does nothing here; Unity keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) { }
		internal virtual void Kill() => dead = true;

		public static T[] FindObjectsOfType<T>() where T : Object => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();

		public static T Instantiate<T>(T o) where T : Object => (T)Copy(o, null, true);
		public static T Instantiate<T>(T o, Transform parent, bool worldPositionStays = false) where T : Object => (T)Copy(o, parent, worldPositionStays);

		static Object Copy(Object o, Transform parent, bool stays)
		{
			var map = new Dictionary<object, object>();
			// A Component passed here becomes a lone copy whose go stays null, since that field is
			// NonSerialized. Unity instead clones the component's whole GameObject and returns the
			// matching component of the copy.
			if (o is not GameObject src)
			{
				var so = (Object)Activator.CreateInstance(o.GetType(), true);
				CopyFields(o, so, map);
				so.name = o.name + "(Clone)";
				(so as ScriptableObject)?.Wake();
				return so;
			}
			var pairs = new List<(Component a, Component b)>();
			var root = Shell(src, map, pairs, null);
			foreach (var (a, b) in pairs) CopyFields(a, b, map);
			root.name = src.name + "(Clone)";
			var rt = root.transform;
			rt.SetParent(parent, false);
			if (stays) { rt.position = src.transform.position; rt.rotation = src.transform.rotation; }
			root.SetActive(src.activeSelf);
			return root;
		}

		static GameObject Shell(GameObject s, Dictionary<object, object> map, List<(Component, Component)> pairs, Transform parent)
		{
			var g = new GameObject(s.name) { layer = s.layer, tag = s.tag };
			g.self = parent == null ? false : s.activeSelf;
			map[s] = g;
			if (parent != null) g.transform.SetParent(parent, false);
			foreach (var c in s.comps)
			{
				var n = c is Transform ? g.transform : g.Add(c.GetType(), false);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (var k in s.transform.kids) Shell(k.gameObject, map, pairs, g.transform);
			return g;
		}

		static readonly Assembly stand = typeof(Object).Assembly;
		internal static IEnumerable<FieldInfo> Fields(Type t, bool all)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (all && t.Assembly == stand || f.IsPublic || f.IsDefined(typeof(SerializeField))))
						yield return f;
		}

		static void CopyFields(object a, object b, Dictionary<object, object> map)
		{
			foreach (var f in Fields(a.GetType(), true))
				if (f.DeclaringType.Assembly == stand || JsonUtility.Ok(f.FieldType, true)) f.SetValue(b, Val(f.GetValue(a), map));
		}

		static object Val(object v, Dictionary<object, object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var n) ? n : o;
				case string or ValueType: return v;
				case Array a:
					var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) r.SetValue(Val(a.GetValue(i), map), i);
					return r;
				case IList l when v.GetType().IsGenericType:
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var x in l) nl.Add(Val(x, map));
					return nl;
			}
			var t = v.GetType();
			if (!t.IsDefined(typeof(SerializableAttribute)) || v is Delegate) return v;
			var c = Activator.CreateInstance(t, true);
			CopyFields(v, c, map);
			return c;
		}
	}

	/// A thing in the scene: a name, a Transform and components.
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new();
		internal readonly List<Component> comps = new();
		internal bool self = true;
		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; }
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			// Every GameObject gets a RectTransform here; Unity gives a plain Transform unless a
			// RectTransform is asked for.
			transform = new RectTransform { go = this };
			comps.Add(transform);
			all.Add(this);
			foreach (var t in components) Add(t, true);
		}

		public bool activeSelf => self;
		public bool activeInHierarchy => self && !dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// This matches the whole name only; Unity also accepts a path of names split by '/'.
		/// </summary>
		public static GameObject Find(string n) => all.FirstOrDefault(g => g.name == n && g.activeInHierarchy);

		public void SetActive(bool v)
		{
			if (self == v) return;
			var was = activeInHierarchy;
			self = v;
			if (was != activeInHierarchy) Flip(!was);
		}

		internal void Flip(bool on)
		{
			foreach (var c in comps.ToArray()) if (!c.dead) c.Activate(on);
			foreach (var k in transform.kids.ToArray()) if (k.gameObject.self) k.gameObject.Flip(on);
		}

		public T AddComponent<T>() where T : Component => (T)Add(typeof(T), true);
		public Component AddComponent(Type t) => Add(t, true);
		internal Component Add(Type t, bool needs)
		{
			if (needs)
				foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
					foreach (var q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
						if (q != null && GetComponent(q) == null) Add(q, true);
			if (t.IsInstanceOfType(transform)) return transform;
			var c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			comps.Add(c);
			if (activeInHierarchy) c.Activate(true);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type t) => comps.FirstOrDefault(c => !c.dead && t.IsInstanceOfType(c));
		public T[] GetComponents<T>() => comps.Where(c => !c.dead).OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool inactive = false) => GetComponentsInChildren<T>(inactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool inactive = false) => Walk(inactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		IEnumerable<GameObject> Walk(bool inactive)
		{
			if (!inactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var k in transform.kids.ToArray()) foreach (var g in k.gameObject.Walk(inactive)) yield return g;
		}

		public void SendMessage(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver)
		{
			bool got = false;
			foreach (var c in comps.ToArray())
				if (c is MonoBehaviour && !c.dead && Msg.Find(c.GetType(), m) != null) { got = true; Msg.Call(c, m, arg, true); }
			if (!got && o == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + m + " has no receiver!");
		}
		public void SendMessage(string m, SendMessageOptions o) => SendMessage(m, null, o);

		internal override void Kill()
		{
			if (dead) return;
			if (activeInHierarchy) Flip(false);
			self = false;
			foreach (var k in transform.kids.ToArray()) k.gameObject.Kill();
			foreach (var c in comps.ToArray()) c.Kill();
			transform.SetParent(null, false);
			all.Remove(this);
			dead = true;
		}
	}

	/// Something attached to a GameObject.
	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		[NonSerialized] internal bool awoken, started;
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go?.name; set => go.name = value; }

		internal virtual void Activate(bool on)
		{
			if (on && !awoken) { awoken = true; Msg.Call(this, "Awake"); }
		}
		internal override void Kill()
		{
			if (dead) return;
			if (awoken && go.activeInHierarchy) Activate(false);
			if (awoken) Msg.Call(this, "OnDestroy");
			go.comps.Remove(this);
			dead = true;
		}

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool inactive = false) => go.GetComponentInChildren<T>(inactive);
		public T[] GetComponentsInChildren<T>(bool inactive = false) => go.GetComponentsInChildren<T>(inactive);
		public T GetComponentInParent<T>(bool inactive = false)
		{
			for (var t = transform; t != null; t = t.parent)
				if ((inactive || t.gameObject.activeInHierarchy) && t.GetComponent<T>() is { } c) return c;
			return default;
		}
		public void SendMessage(string m, object arg = null, SendMessageOptions o = SendMessageOptions.RequireReceiver) => go.SendMessage(m, arg, o);
	}

	/// A component that can be switched on and off.
	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (awoken && go.activeInHierarchy) Msg.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
		internal override void Activate(bool on)
		{
			base.Activate(on);
			if (_enabled && !dead) Msg.Call(this, on ? "OnEnable" : "OnDisable");
			if (!on) Co.StopAll(this);
		}
	}

	/// A script component: messages found by reflection, coroutines.
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator e)
		{
			if (!isActiveAndEnabled) { Debug.LogError("Coroutine couldn't be started because " + name + " is inactive"); return null; }
			return Co.Start(this, e, null);
		}
		public Coroutine StartCoroutine(string m, object arg = null) => (Msg.Call(this, m, arg, true) as IEnumerator) is { } e ? Co.Start(this, e, m) : null;
		public void StopCoroutine(Coroutine c) => Co.Stop(x => x == c);
		public void StopCoroutine(string m) => Co.Stop(x => x.owner == this && x.method == m);
		public void StopAllCoroutines() => Co.StopAll(this);
		public static void print(object m) => Debug.Log(m);
	}

	/// An asset-like object made in code.
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type t)
		{
			var s = (ScriptableObject)Activator.CreateInstance(t, true);
			s.Wake();
			return s;
		}
		internal void Wake() { Msg.Call(this, "Awake"); Msg.Call(this, "OnEnable"); }
		internal override void Kill() { Msg.Call(this, "OnDisable"); Msg.Call(this, "OnDestroy"); dead = true; }
	}

	/// Finds and calls the engine's messages by name (private ones too).
	static class Msg
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new();
		internal static MethodInfo Find(Type t, string m)
		{
			if (cache.TryGetValue((t, m), out var r)) return r;
			for (var b = t; b != null && r == null; b = b.BaseType)
				r = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == m && x.GetParameters().Length <= 1);
			return cache[(t, m)] = r;
		}
		internal static object Call(object o, string m, object arg = null, bool send = false)
		{
			var f = Find(o.GetType(), m);
			if (f == null) return null;
			try
			{
				var r = f.Invoke(o, f.GetParameters().Length == 0 ? null : new[] { arg });
				if (r is IEnumerator e && !send && o is MonoBehaviour mb) return Co.Start(mb, e, null);
				return r;
			}
			catch (TargetInvocationException x) { Debug.LogException(x.InnerException); return null; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)] public abstract class PropertyAttribute : Attribute { }
	/// <summary>
	/// The header and tooltip text is dropped here; Unity keeps it in the attributes' readonly
	/// header and tooltip fields.
	/// </summary>
	public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type a, Type b = null, Type c = null) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
	}
	[AttributeUsage(AttributeTargets.Method)] public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute { public readonly string oldName; public FormerlySerializedAsAttribute(string n) => oldName = n; }
}

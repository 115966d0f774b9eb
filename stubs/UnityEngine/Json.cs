// Stand-in for the Unity engine (UnityEngine): plain, so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.Serialization;

namespace UnityEngine
{
	/// Reads JSON into an object's serialised fields (public or [SerializeField]), as the engine does.
	public static class JsonUtility
	{
		/// <summary>
		/// Unity's FromJson refuses a MonoBehaviour or ScriptableObject type with an
		/// ArgumentException; this stub creates any T through its constructor.
		/// </summary>
		public static T FromJson<T>(string json) => (T)Fill((JsonObject)JsonNode.Parse(json), Activator.CreateInstance(typeof(T), true));
		public static void FromJsonOverwrite(string json, object o) => Fill((JsonObject)JsonNode.Parse(json), o);

		static object Fill(JsonObject j, object o)
		{
			foreach (var f in Object.Fields(o.GetType(), false))
			{
				if (!Ok(f.FieldType)) continue;
				var keys = new[] { f.Name }.Concat(f.GetCustomAttributes<FormerlySerializedAsAttribute>().Select(a => a.oldName));
				foreach (var k in keys)
					if (j.TryGetPropertyValue(k, out var n)) { f.SetValue(o, Read(n, f.FieldType, f.GetValue(o))); break; }
			}
			return o;
		}

		internal static bool Ok(Type t, bool objects = false)
		{
			if (t.IsArray) return Ok(t.GetElementType(), objects);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Ok(t.GetGenericArguments()[0], objects);
			if (typeof(Object).IsAssignableFrom(t)) return objects;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || !t.IsAbstract && !t.IsInterface && !t.IsGenericType
				&& (t.IsValueType || t.IsDefined(typeof(SerializableAttribute)) && t.Assembly != typeof(object).Assembly && !t.IsSubclassOf(typeof(Delegate)));
		}

		static object Read(JsonNode n, Type t, object old)
		{
			if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (n is JsonArray a)
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = a.Select(x => Read(x, et, null)).ToArray();
				if (t.IsArray) { var r = Array.CreateInstance(et, items.Length); items.CopyTo(r, 0); return r; }
				var l = (IList)Activator.CreateInstance(t);
				foreach (var x in items) l.Add(x);
				return l;
			}
			if (n is JsonObject o) return Fill(o, old ?? Activator.CreateInstance(t, true));
			var e = n.GetValue<JsonElement>();
			var s = e.ValueKind == JsonValueKind.String ? e.GetString() : null;
			if (t == typeof(string)) return s ?? e.GetRawText();
			if (t.IsEnum) return s != null ? Enum.Parse(t, s, true) : Enum.ToObject(t, e.GetInt64());
			if (e.ValueKind is JsonValueKind.True or JsonValueKind.False) return Convert.ChangeType(e.GetBoolean(), t);
			return Convert.ChangeType(s ?? (e.TryGetDecimal(out var d) ? d : (object)e.GetDouble()), t, CultureInfo.InvariantCulture);
		}
	}
}

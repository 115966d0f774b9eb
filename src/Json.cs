/*
 * Reads and writes JSON through System.Text.Json while exposing plain dictionaries and lists. Read
 * turns a parsed document into JsonObject, JsonArray, string, bool, number or null; Get converts a
 * stored value to the caller's type; ToJson writes such a tree back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

/// A JSON object: parsed small integers are Int32, larger Int64, other numbers double.
public class JsonObject : Dictionary<string, object>
{
	public string ToJson() => JSONHelper.ToJson(this);

	public override string ToString() => ToJson();

	/// Null on bad input.
	public static JsonObject FromJson(string json)
	{
		// Any parse error, and any root that is not an object, gives null.
		try
		{
			// The document is disposed before returning; this works because Read copies every
			// string and number into new objects.
			using (var d = JsonDocument.Parse(json))
				return JSONHelper.Read(d.RootElement) as JsonObject;
		}
		catch { return null; }
	}
}

public class JsonArray : List<object>
{
	public JsonArray() { }
	public JsonArray(int capacity) : base(capacity) { }
}

public static class JSONHelper
{
	/// The value under key converted to T; the fallback for a missing key, a null value or null data.
	public static T Get<T>(this JsonObject data, string key, T fallback = default) =>
		data != null && data.TryGetValue(key, out var v) ? v.Cast(fallback) : fallback;

	internal static object Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var o = new JsonObject();
				// A repeated key keeps its last value, since the indexer overwrites.
				foreach (var p in e.EnumerateObject()) o[p.Name] = Read(p.Value);
				return o;
			case JsonValueKind.Array:
				var a = new JsonArray();
				foreach (var x in e.EnumerateArray()) a.Add(Read(x));
				return a;
			case JsonValueKind.String: return e.GetString();
			// Picks the narrowest fit: 7 becomes Int32, 3000000000 becomes Int64 and 1.5 becomes a
			// double.
			case JsonValueKind.Number: return e.TryGetInt32(out var i) ? i : e.TryGetInt64(out var l) ? l : (object)e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	internal static string ToJson(object v)
	{
		var m = new MemoryStream();
		// The writer's disposal flushes its buffered bytes, so the stream must be read only after
		// the using ends.
		using (var w = new Utf8JsonWriter(m)) Write(w, v);
		return Encoding.UTF8.GetString(m.ToArray());
	}

	static void Write(Utf8JsonWriter w, object v)
	{
		switch (v)
		{
			case null: w.WriteNullValue(); break;
			case string s: w.WriteStringValue(s); break;
			case bool b: w.WriteBooleanValue(b); break;
			// Dictionaries are matched before IEnumerable because a dictionary is also enumerable
			// and would otherwise be written as an array. For the same reason string comes first,
			// since it enumerates its chars.
			case IDictionary d:
				w.WriteStartObject();
				foreach (DictionaryEntry kv in d)
				{
					w.WritePropertyName(kv.Key.ToString());
					Write(w, kv.Value);
				}
				w.WriteEndObject();
				break;
			case IEnumerable l:
				w.WriteStartArray();
				foreach (var x in l) Write(w, x);
				w.WriteEndArray();
				break;
			case float f: w.WriteNumberValue(f); break;
			case double x: w.WriteNumberValue(x); break;
			// Remaining convertibles, such as int, long, byte and enum values, are written as
			// their Int64 value.
			case IConvertible c: w.WriteNumberValue(c.ToInt64(null)); break;
			default: w.WriteStringValue(v.ToString()); break;
		}
	}
}

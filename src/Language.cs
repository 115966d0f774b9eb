/*
 * Looks up localised texts by key in a table built on the first lookup from the strings resource.
 * StringLocale wraps a serialized key and converts implicitly from a string and to its looked-up
 * text, with null staying null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Localised texts from Resources/strings.json (a flat key → text table); a missing key reads as itself.
public static class Language
{
	static Dictionary<string, string> table;

	public static SystemLanguage CurrentLanguage => Application.systemLanguage;

	public static string Get(string key, params object[] args)
	{
		if (table == null)
		{
			table = new Dictionary<string, string>();
			// A value that is not a string is stored as a null entry.
			foreach (var kv in JsonObject.FromJson(Resources.Load<TextAsset>("strings").text))
				table[kv.Key] = kv.Value as string;
		}
		var text = key != null && table.TryGetValue(key, out var t) ? t : key;
		// Without args the text comes back unformatted, so braces in it stay literal.
		return args.Length > 0 ? string.Format(text, args) : text;
	}
}

/// A localisation key; converts to its localised text.
[Serializable]
public class StringLocale
{
	[SerializeField] string tag;

	StringLocale() { }

	public StringLocale(string tag)
	{
		this.tag = tag;
	}

	public string Tag => tag;

	public static implicit operator StringLocale(string tag) => new StringLocale(tag);

	public static implicit operator string(StringLocale s) => s == null ? null : Language.Get(s.tag);
}

public static class _StringLocale
{
	public static bool IsAssigned(StringLocale s) => s != null && !string.IsNullOrEmpty(s.Tag);
}

using System;
using UnityEngine;

/// Limits an entry picker to database entries with this filter key.
[AttributeUsage(AttributeTargets.Field)]
public class DatabaseEntryFilterAttribute : PropertyAttribute
{
	public readonly string Filter;

	public DatabaseEntryFilterAttribute(string filter)
	{
		Filter = filter;
	}
}

/// Hides the field in Play mode.
[AttributeUsage(AttributeTargets.Field)]
public class HideInPlayAttribute : PropertyAttribute { }

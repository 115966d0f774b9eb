using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// Marks an int field as an entry id of the given database, picked in the inspector.
	[AttributeUsage(AttributeTargets.Field)]
	public class IdAttribute : PropertyAttribute
	{
		public readonly Type Database;

		public IdAttribute(Type databaseType)
		{
			Database = databaseType;
		}
	}
}

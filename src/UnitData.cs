/*
 * Database entry for a unit: an appearance transform and a list of stat sets, one per level. It
 * has a single fixed category, with key "none" and id 0, and SetCategory ignores its argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;

[Serializable]
public class UnitData: DatabaseEntry
{
    public Transform appearance;
    public List<UnitLevelData> levels = new List<UnitLevelData>();

    /// <summary>
    /// Supplies no component list.
    /// </summary>
    public override List<ScriptableObject> ComponentList(){return null;}

    public override EntryTypes Type
    {
        get { return EntryTypes.Unit; }
    }

	public override string GetCategoryKey()
	{
		return "none";
	}

	public override byte GetCategoryID()
	{
		return 0;
	}

	public override void SetCategory(byte _categoryID){}
}
/// <summary>
/// The stats that make up one level of a unit.
/// </summary>
[Serializable]
public class UnitLevelData
{
	public List<Stat> stats = new List<Stat>();
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Registry of the characters that the tutorial window shows with a GUI prefab of their own.</summary>
public class CharacterPrefabs : ScriptableObject
{
	[Serializable]
	public class Data
	{
		public GameObject Prefab, GUIPrefab;
		public bool UseFloor;
	}

	public List<Data> Characters = new List<Data>();

	static CharacterPrefabs instance;

	public static CharacterPrefabs Instance
	{
		get { return instance != null ? instance : instance = CreateInstance<CharacterPrefabs>(); }
	}

	/// <summary>The registered data of the prefab, or null.</summary>
	public Data GetData(GameObject _prefab)
	{
		return _prefab == null ? null : Characters.Find(d => d.Prefab == _prefab);
	}
}

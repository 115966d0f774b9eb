/*
 * On Start, prints the name of the unit whose id is chosen in the inspector.
 */
using UnityEngine;
using Mimenia.SDK.Tools;

public class IdPropertyExample : MonoBehaviour
{
	[Id (typeof (UnitDatabase))]
	public int id;

	void Start ()
	{
		print (DataManager.units [id].name);
	}
}

using System.Numerics;
using Mimenia.SDK;
using UnityEngine;

/// The port desk: shows the boat's loaded cargo boxes and calls an idle boat in once it is due back.
public class DeskShipController : MonoBehaviour
{
	public static DeskShipController Instance;
	public GameObject[] boxes = new GameObject[0];

	void Awake()
	{
		Instance = this;
	}

	/// <summary>Shows one box per loaded cargo position.</summary>
	public void BoatBoxInit()
	{
		int n = 0;
		foreach (var q in Player.Current.BoatQuests.ActiveQuests)
		{
			n += BitOperations.PopCount((uint)q.loaded);
		}
		for (int i = 0; i < boxes.Length; i++)
		{
			boxes[i].SetActive(i < n);
		}
	}

	void Update()
	{
		var boat = Boat.instance;
		if (boat && !boat.available && !boat.IsMoving && Player.Current && Player.Current.Loaded && Player.Current.BoatQuests.ReturnTime <= 0)
		{
			boat.Summon();
		}
	}
}

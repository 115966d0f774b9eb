using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>On a map view with a collider (GameCamera sends it OnTap); on an entity's view a tap goes to the entity's map component.</summary>
public class MapObject : MonoBehaviour
{
	public Vector3 MapSize
	{
		get
		{
			var c = GetComponent<BoxCollider>();
			return c ? c.size : Vector3.one;
		}
	}

	public virtual void OnTap()
	{
		var v = GetComponentInParent<EntityView>();
		if (v && v.Entity) v.Entity.GetData<ComponentMapObjectData>()?.Tap();
	}
}

/// <summary>A thing on the map that answers taps with an effect.</summary>
public class ClickerObjectBase : MonoBehaviour
{
	/// <summary>The effect so named (from ClickerManager.Effects, else an empty object of that name) shows at pos for 2 s.</summary>
	public static void PlayPuff(Vector3 pos, string effect)
	{
		var m = ClickerManager.Instance;
		var p = m ? m.Effects.Find(e => e.name == effect) : null;
		var go = p ? Instantiate(p) : new GameObject();
		go.name = effect;
		go.transform.position = pos;
		go.SetActive(true);
		Destroy(go, 2);
	}
}

/// <summary>Tapped: a puff and the "Click" trigger.</summary>
public class ClickerObject : ClickerObjectBase
{
	public string Effect = "Puff";

	void OnTap()
	{
		if (!enabled) return;
		PlayPuff(transform.position, Effect);
		var a = GetComponentInChildren<Animator>();
		if (a) a.SetTrigger("Click");
	}
}

/// <summary>Turned as the main camera is.</summary>
public class Billboard : MonoBehaviour
{
	void LateUpdate()
	{
		var c = Camera.main;
		if (c) transform.rotation = c.transform.rotation;
	}
}

/// <summary>Wanders within Radius of where it starts.</summary>
public class YardUnit : MonoBehaviour
{
	public float Radius = 2;

	void Start()
	{
		var u = GetComponent<Unit>() ?? gameObject.AddComponent<Unit>();
		u.MoveAround(new UnitPath { points = { new PathEntry { Point = new PathPoint { center = transform.position, radius = Radius } } } });
	}
}

/// <summary>The clicker settings: effects for PlayPuff and the daily bonus table, a row per streak day.</summary>
public class ClickerManager : MonoBehaviour
{
	[Serializable]
	public class Bonus
	{
		public int Gems, Coins;
	}

	public static ClickerManager Instance { get; private set; }
	public List<GameObject> Effects = new List<GameObject>();
	[SerializeField] Bonus[] dailyBonus = { new Bonus { Coins = 10 } };

	void Awake() => Instance = this;

	/// <summary>Each day's main reward: its gems, or its coins when it gives no gems.</summary>
	public Item[] DailyBonus => Array.ConvertAll(dailyBonus, b =>
		b.Gems > 0 ? new Item(ItemDatabase.instance.bankCurrencyId, b.Gems) : new Item(ItemDatabase.instance.coinsId, b.Coins));

	public Bonus DailyBonusFind(int day) => dailyBonus[day];
}

public enum MoneyTreeState { none, small, middle, big, big_def }

/// <summary>The money tree's look: PlayGrow plays the state's animation, then raises OnAnimationFinish.</summary>
public class MoneyTreeController : MonoBehaviour
{
	public static MoneyTreeController Instance { get; set; }
	public static event Action OnAnimationFinish;

	public void PlayGrow(MoneyTreeState s)
	{
		StopAllCoroutines();
		StartCoroutine(Grow(s));
	}

	IEnumerator Grow(MoneyTreeState s)
	{
		var a = GetComponentInChildren<Animator>(true);
		if (a) a.Play(s.ToString());
		yield return null;
		if (a) yield return new WaitForSeconds(a.GetCurrentAnimatorStateInfo(0).length);
		OnAnimationFinish?.Invoke();
	}
}

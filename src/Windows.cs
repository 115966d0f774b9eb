using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window with a close button.
/// </summary>
public class UIClosableWindow : WindowBase
{
	public Button CloseButton;

	protected override void Awake()
	{
		base.Awake();
		CloseButton.onClick.AddListener(Close);
	}
}

/// <summary>
/// A window that shows the time left on each clock tick while it is open.
/// </summary>
public abstract class UITimerWindow : UIClosableWindow
{
	public Text Title, TimeLeft;

	protected abstract long Left { get; }

	protected void OnEnable()
	{
		Clocks.OnTick += Tick;
	}

	protected void OnDisable()
	{
		Clocks.OnTick -= Tick;
	}

	public override void OnShow()
	{
		Tick();
	}

	protected virtual void Tick()
	{
		TimeLeft.text = Clocks.SecToTime(Math.Max(0, Left));
	}
}

/// <summary>
/// A running timer (an area being opened): the time left and the progress, closed when the time is
/// up; speed-up closes it and runs the caller's callback.
/// </summary>
public class UIProgressInterface : UITimerWindow
{
	public Image Progress;
	public Button SpeedUpButton;
	long finish, total;
	Action onSpeedUp;

	protected override void Awake()
	{
		base.Awake();
		SpeedUpButton.onClick.AddListener(() =>
		{
			Close();
			onSpeedUp.Execute();
		});
	}

	public void Open(long finishTime, long total, string title, Action onSpeedUp)
	{
		finish = finishTime;
		this.total = total;
		this.onSpeedUp = onSpeedUp;
		Title.text = title;
		Open();
		Tick();
	}

	protected override long Left => finish - Clocks.time;

	protected override void Tick()
	{
		base.Tick();
		Progress.fillAmount = total > 0 ? 1 - Mathf.Clamp01(Left / (float)total) : 1;
		if (Left <= 0)
		{
			Close();
		}
	}
}

/// <summary>
/// The port: the time until the boat is back (ReturnTime, seconds left); speed-up closes it and
/// summons the boat. While the boat is back with a reward waiting (the rule of its reward box), the
/// collect button pays it.
/// </summary>
public class UISpeedUpPortInterface : UITimerWindow
{
	public Button SpeedUpButton, CollectButton;

	protected override void Awake()
	{
		base.Awake();
		SpeedUpButton.onClick.AddListener(() =>
		{
			Close();
			Player.Current.BoatQuests.SpeedUp();
			Boat.instance.Summon();
		});
		CollectButton.onClick.AddListener(() =>
		{
			Player.Current.BoatQuests.CollectBonus();
			Tick();
		});
	}

	public static void Show()
	{
		GUIManager.Instance.OpenWindow<UISpeedUpPortInterface>();
	}

	protected override long Left => Player.Current.BoatQuests.ReturnTime;

	protected override void Tick()
	{
		base.Tick();
		var boat = Player.Current.BoatQuests;
		SpeedUpButton.interactable = Left > 0;
		CollectButton.gameObject.SetActive(Left <= 0 && !boat.HaveCompleteQuest && boat.HaveAvaliableBonus());
	}
}

/// <summary>
/// The money tree: the daily bonus table, the streak day, and the time until the tree grows.
/// </summary>
public class UIMoneyTree : UITimerWindow
{
	public Text Day;
	public GUIList Bonuses;

	public override void OnShow()
	{
		var tree = EntityDaily.Current;
		Day.text = tree != null ? (tree.InARow + 1).ToString() : string.Empty;
		var table = ClickerManager.Instance.DailyBonus;
		Bonuses.Clear();
		for (int i = 0; i < table.Length; i++)
		{
			((ItemPrefab)Bonuses.getElement(i)).Init(table[i].id, table[i].Count.ToString());
		}

		base.OnShow();
	}

	protected override long Left
	{
		get
		{
			var job = EntityDaily.Current?.CurrentJob;
			return job != null ? job.endingTime - Clocks.time : 0;
		}
	}
}

/// <summary>
/// The orders: how many board orders are active; the boat quest's positions, each with a button that
/// loads it while the boat is not away (a full load departs and sends the boat); the board orders,
/// each with a button that fulfils it when the player holds its items and calls the plane, whose
/// arrival pays it.
/// </summary>
public class UIOrdersInterface : UIClosableWindow
{
	public Text Orders;
	public GUIList Cargo, Board;
	[SerializeField] UIDialogButton buttonPrefab;

	protected override void Awake()
	{
		base.Awake();
		Cargo.Template = Board.Template = buttonPrefab;
	}

	public override void OnShow()
	{
		var p = Player.Current;
		var orders = p.BoardQuests.ActiveQuests;
		Orders.text = orders.Count.ToString();
		Cargo.Clear();
		int n = 0;
		var away = p.BoatQuests.ReturnTime > 0;
		foreach (var q in p.BoatQuests.ActiveQuests)
		{
			for (int i = 0; i < q.Needs.Count; i++)
			{
				var loaded = (q.loaded >> i & 1) == 1;
				Add(Cargo, n++, Names(q.Needs.GetRange(i, 1)) + (loaded ? " loaded" : string.Empty), !loaded && !away, Load(q, i));
			}
		}

		Board.Clear();
		for (int i = 0; i < orders.Count; i++)
		{
			var o = orders[i];
			Add(Board, i, Names(o.Needs) + " -> " + Names(o.Rewards), !o.done, () => Fulfil(o));
		}
	}

	/// <summary>Shows button i of the list with its caption, enabled or not, running onClick.</summary>
	internal static void Add(GUIList list, int i, string caption, bool interactable, Action onClick)
	{
		var b = (UIDialogButton)list.getElement(i);
		b.Caption.text = caption;
		b.Button.interactable = interactable;
		b.Button.onClick.AddListener(() => onClick());
	}

	static string Names(List<Item> items) => string.Join(", ", items.ConvertAll(i => i.Data.name + " x" + i.Count));

	Action Load(Quest q, int i) => () =>
	{
		var boat = Player.Current.BoatQuests;
		if (!boat.LoadCargo(q, i))
		{
			return;
		}

		DeskShipController.Instance.BoatBoxInit();
		if (q.done && boat.Depart())
		{
			Boat.instance.Send();
		}

		OnShow();
	};

	void Fulfil(Quest order)
	{
		var board = Player.Current.BoardQuests;
		if (!board.Holds(order))
		{
			return;
		}

		board.complete(order);
		Airplane.instance.TryCall();
		OnShow();
	}
}

/// <summary>
/// The storage: every item the player holds, with its count.
/// </summary>
public class UIStorageInterface : UIClosableWindow
{
	public GUIList Stock;

	public static void Show()
	{
		GUIManager.Instance.OpenWindow<UIStorageInterface>();
	}

	public override void OnShow()
	{
		var inv = Player.Current.Items;
		int n = 0;
		Stock.Clear();
		foreach (var i in ItemDatabase.instance.Items)
		{
			if (inv.ItemCount(i.id) > 0)
			{
				((ItemPrefab)Stock.getElement(n++)).Init(i.id, inv.ItemCount(i.id).ToString());
			}
		}
	}
}

/// <summary>
/// The cross-promo window: a banner of the router (a tap on it opens the game's page) and the
/// install reward.
/// </summary>
public class UISuperFriendly : BannerRouterWindow
{
	public Button CloseButton;

	protected override void Awake()
	{
		base.Awake();
		CloseButton.onClick.AddListener(Close);
	}
}

/// <summary>
/// The quit window: a promo banner, with a quit button when asked to quit.
/// </summary>
public class QuitWindow : BannerRouterWindow
{
	public Button CloseButton, QuitButton;

	protected override void Awake()
	{
		base.Awake();
		CloseButton.onClick.AddListener(Close);
		QuitButton.onClick.AddListener(Application.Quit);
	}

	public static void Show(bool quit)
	{
		var w = GUIManager.Instance.GetWindow<QuitWindow>();
		w.QuitButton.gameObject.SetActive(quit);
		w.Open();
	}
}

/// <summary>
/// The settings window; Help opens it on its help page.
/// </summary>
public class UISettingsInterface : UIClosableWindow
{
	public GameObject HelpPage;

	public override void OnShow()
	{
		HelpPage.SetActive(false);
	}

	public static void Help()
	{
		GUIManager.Instance.OpenWindow<UISettingsInterface>().HelpPage.SetActive(true);
	}
}

/// <summary>
/// The roulette: the spin button turns the wheel, slowing to a stop; rolling is true meanwhile.
/// </summary>
public class UIRoulette : UIClosableWindow
{
	public static bool rolling;
	public Transform Wheel;
	public Button SpinButton;
	[SerializeField] float spinTime = 3, speed = 720;

	protected override void Awake()
	{
		base.Awake();
		SpinButton.onClick.AddListener(() => StartCoroutine(Spin()));
	}

	IEnumerator Spin()
	{
		rolling = true;
		SpinButton.interactable = false;
		for (float t = 0; t < spinTime; t += Time.deltaTime)
		{
			Wheel.Rotate(0f, 0f, speed * (1 - t / spinTime) * Time.deltaTime);
			yield return null;
		}

		OnDisable();
	}

	protected void OnDisable()
	{
		rolling = false;
		SpinButton.interactable = true;
	}
}

using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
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
/// summons the boat.
/// </summary>
public class UISpeedUpPortInterface : UITimerWindow
{
	public Button SpeedUpButton;

	protected override void Awake()
	{
		base.Awake();
		SpeedUpButton.onClick.AddListener(() =>
		{
			Close();
			Player.Current.BoatQuests.SpeedUp();
			Boat.instance.Summon();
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
		SpeedUpButton.interactable = Left > 0;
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
/// The board orders: how many are active.
/// </summary>
public class UIOrdersInterface : UIClosableWindow
{
	public Text Orders;

	public override void OnShow()
	{
		Orders.text = Player.Current.BoardQuests.ActiveQuests.Count.ToString();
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

using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog put together from parts: a title, a text, items with the gem price of the missing ones,
/// and buttons.
/// </summary>
public class UIDialog : WindowBase
{
	public Text Title, Message, Price;
	public GUIList Items, Buttons;
	[SerializeField] UIDialogButton buttonPrefab;
	[SerializeField] int gemsPerItem = 2, coinsPerGem = 20;

	Part[] parts;
	int items, buttons, cost, gems;
	readonly List<Item> missing = new List<Item>();

	protected override void Awake()
	{
		base.Awake();
		Buttons.Template = buttonPrefab;
	}

	public static UIDialog Show(string title, params Part[] parts)
	{
		var d = GUIManager.Instance.GetWindow<UIDialog>();
		d.Title.text = title;
		d.Message.text = string.Empty;
		d.parts = parts;
		d.Refresh();
		d.Open();
		return d;
	}

	/// <summary>
	/// Shows the dialog once no other window is open.
	/// </summary>
	public static void ShowQueued(string title, string text, List<Item> items, params UIDialogButton.Data[] buttons)
	{
		var parts = new List<Part> { new ItemList(items) };
		parts.AddRange(buttons);
		GUIManager.Instance.CallInQueue(() => Show(title, parts.ToArray()).Message.text = text);
	}

	/// <summary>
	/// Draws the parts again, e.g. after a video granted an item.
	/// </summary>
	internal void Refresh()
	{
		Items.Clear();
		Buttons.Clear();
		missing.Clear();
		items = buttons = cost = gems = 0;
		foreach (var p in parts)
		{
			p.Apply(this);
		}

		Price.text = cost > 0 ? cost.ToString() : string.Empty;
	}

	internal void AddItem(int id, string count)
	{
		((ItemPrefab)Items.getElement(items++)).Init(id, count);
	}

	internal UIDialogButton AddButton(string caption, Action onClick)
	{
		var b = (UIDialogButton)Buttons.getElement(buttons++);
		b.Caption.text = caption;
		b.Button.onClick.AddListener(() => onClick());
		return b;
	}

	/// <summary>
	/// The player has the gems for the missing items besides the gems in the price.
	/// </summary>
	internal bool CanBuy => cost + gems == 0 || Player.Current.Items.ItemCount(Player.Current.Items.Gems.id) >= cost + gems;

	internal void BuyMissing()
	{
		var inv = Player.Current.Items;
		if (cost > 0)
		{
			inv.AddItem(inv.Gems.id, -cost, null, StatisticTag.Buy, ProcessMethod.Override);
		}

		foreach (var m in missing)
		{
			inv.AddItem(m.id, m.Count, null, StatisticTag.Buy, ProcessMethod.Override);
		}
	}

	/// <summary>
	/// A piece of the dialog.
	/// </summary>
	public abstract class Part
	{
		public abstract void Apply(UIDialog d);
	}

	/// <summary>
	/// Items with their counts.
	/// </summary>
	public class ItemList : Part
	{
		protected readonly List<Item> items;

		public ItemList(List<Item> items)
		{
			this.items = items;
		}

		public override void Apply(UIDialog d)
		{
			foreach (var i in items)
			{
				d.AddItem(i.id, i.Count.ToString());
			}
		}
	}

	/// <summary>
	/// A price: each item as have/need. Missing gems cannot be bought; any other missing item costs
	/// gemsPerItem gems a unit, coins one gem per coinsPerGem started.
	/// </summary>
	public class ItemListBuy : ItemList
	{
		public ItemListBuy(List<Item> price) : base(price) { }

		public override void Apply(UIDialog d)
		{
			var inv = Player.Current.Items;
			foreach (var i in items)
			{
				int have = inv.ItemCount(i.id);
				d.AddItem(i.id, have + "/" + i.Count);
				if (i.id == inv.Gems.id)
				{
					d.gems += i.Count;
				}
				else if (have < i.Count)
				{
					int m = i.Count - have;
					d.missing.Add(new Item(i.id, m));
					d.cost += i.id == inv.Coins.id ? (m + d.coinsPerGem - 1) / d.coinsPerGem : m * d.gemsPerItem;
				}
			}
		}
	}

	/// <summary>
	/// Watches a rewarded video that grants the item, then draws the dialog again; usable while a
	/// video is ready.
	/// </summary>
	public class VideoButton : UIDialogButton.Data
	{
		readonly Item item;

		public VideoButton(Item item) : base(Language.Get("watch_video"), null)
		{
			this.item = item;
		}

		public override void Apply(UIDialog d)
		{
			d.AddButton(caption, () => AdsMimenia.ShowRewardVideo(ok =>
			{
				if (ok)
				{
					Player.Current.Items.AddItem(item.id, item.Count, null, StatisticTag.Video, ProcessMethod.Override);
					d.Refresh();
				}
			})).Button.interactable = AdsMimenia.RewardVideoReady();
		}
	}

	/// <summary>
	/// Buys the missing items for gems, closes and runs the action; usable while the gems suffice.
	/// Put it after the price.
	/// </summary>
	public class ButtonConfirm : UIDialogButton.Data
	{
		public ButtonConfirm(Action onClick) : base(Language.Get("confirm"), onClick) { }

		public override void Apply(UIDialog d)
		{
			d.AddButton(caption, () =>
			{
				if (d.CanBuy)
				{
					d.BuyMissing();
					Press(d);
				}
			}).Button.interactable = d.CanBuy;
		}
	}

	public class ButtonDefault : UIDialogButton.Data
	{
		public ButtonDefault(string caption, Action onClick) : base(caption, onClick) { }
	}
}

/// <summary>
/// A dialog button: a button with a caption on it.
/// </summary>
public class UIDialogButton : GUIElementBase
{
	public Button Button;
	public Text Caption;

	void Awake()
	{
		Caption.transform.SetParent(Button.transform, false);
	}

	public override void Init()
	{
		Caption.text = string.Empty;
		Button.interactable = true;
		Button.onClick.RemoveAllListeners();
	}

	/// <summary>
	/// A button of a dialog: its caption and the action run once the dialog has closed.
	/// </summary>
	public class Data : UIDialog.Part
	{
		protected readonly string caption;
		readonly Action onClick;

		public Data(string caption, Action onClick)
		{
			this.caption = caption;
			this.onClick = onClick;
		}

		public override void Apply(UIDialog d)
		{
			d.AddButton(caption, () => Press(d));
		}

		protected void Press(UIDialog d)
		{
			d.Close();
			onClick.Execute();
		}
	}
}

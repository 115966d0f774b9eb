/*
 * Runs a daily bonus money tree: once a day the player collects drops sized by the current streak,
 * and a separate growth sequence gives a one-time gem reward. Refresh builds the drop list from
 * ClickerManager's bonus for InARow and hands it to the job queue, or clears the drops once they
 * are collected. On a date change, both Serialize and Deserialize advance the streak and wrap it
 * to 0 at the end of the bonus table. A small tree runs a timed job whose end grows it to middle,
 * a tap grows a middle tree to big, and the end of the big animation pays the gems and sets
 * big_def.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityDaily : EntityBase
{
	/// <summary>
	/// Player level needed before Init makes the tree clickable.
	/// </summary>
	public const int NeedLevel = 5;
	/// <summary>
	/// Gems paid once when the big animation finishes; it also sets the starting capacity of the
	/// drop list.
	/// </summary>
	public const int moneyTreeFirstReward = 10;
	
	public static EntityDaily Current => Player.Current.Entities.GetEntities< EntityDaily >().Get();
	/// <summary>
	/// Job length in seconds; zero or less makes StartTimer use Clocks.TillDaily instead.
	/// </summary>
	public static int Length = 86400;

	public int InARow { get; private set; }
	private bool isCollected = false;
	
	public bool IsCollected
	{
		get => isCollected;
		private set
		{
			isCollected = value;
			Refresh ();
		}
	}

	private ComponentAnimatorData anim;
	private ComponentJobQueueData jobs;

	private MoneyTreeState currentTreeState;

	protected override void Init ()
	{
		base.Init ();

		var mapData = GetData< ComponentMapObjectData >();
		if (mapData!=null)
		{
			mapData.IsDraggable = false;
			mapData.IsClickableSet ( this, Player.Current.level >= NeedLevel, 5 );
			// Tap order: a running job opens the money tree window; a middle tree grows to big,
			// resets the streak and waits for the animation reward; a collected tree shows a
			// come-tomorrow text; anything else returns false.
			mapData.OnSelectFirst += _b =>
			{
				if ( CurrentJob != null )
				{
					GUIManager.Instance.OpenWindow < UIMoneyTree > ();
					return true;
				}
				
				if (currentTreeState == MoneyTreeState.middle)
				{
					PlayGrowAnim ( MoneyTreeState.big );
					InARow = 0;
					MoneyTreeController.OnAnimationFinish += OnAnimationFinish;
					return true;
				}
			
				if ( IsCollected )
				{
					SoaringText.instance.Init ( Language.Get ( "dailyComeTomorrow" ) );
					return true;
				}

				return false;
			};
		}

		anim = GetData< ComponentAnimatorData >();
		jobs = GetData< ComponentJobQueueData >();
			
		jobs.OnDropClaimed += ( _data, _drop ) =>
		{
			anim.SwitchToState("harvest");
		};
			
		jobs.OnDropsClaimed += _data =>
		                       {
			                       IsCollected = true;
			                       anim.SetBool ( "IsReady", false );
		                       };
	}
	public bool CollectAll ()
	{
		if ( IsCollected ) return false;

		if ( !jobs.ClaimDropAll ( true, null, DisplayType.Drop ) ) return false;

		IsCollected = true;
		Refresh ();

		return true;
	}
	public void Refresh ()
	{
		if ( !isCollected )
		{
			Item itemLow = ClickerManager.Instance.DailyBonus[ InARow ];
			
			ClickerManager.Bonus bonus = ClickerManager.Instance.DailyBonusFind ( InARow );

			int gems = bonus.Gems, coins = bonus.Coins;
			List<EntityDrop> drops = new List< EntityDrop > ( moneyTreeFirstReward );

			int flow;
			float preDecrease;
			// With gems and coins both present, the coins become two drops and the gems are split
			// with divisor 8; otherwise the single currency is split with divisor 10.
			if ( gems == 0 )
			{
				flow = coins;
				preDecrease = 10;
			}
			else
			{
				flow = gems;
				if ( coins > 0 )
				{
					preDecrease = 8;
					byte first = (byte)(coins / 2f);
					drops.Add ( new EntityDrop ( Player.Current.Items.Coins.Data, first ) );
					drops.Add ( new EntityDrop ( Player.Current.Items.Coins.Data, coins - first ) );
				}
				else
				{
					preDecrease = 10;
				}
			}

			// Each drop gets base10 and the accumulator spreads the remainder. For flow 25 and
			// divisor 10, base10 is 2 and the step is 0.5, giving ten drops of 2, 3, 2, 3 and so
			// on. For flow 4, ceiling gives base10 1 and four drops of 1.
			int base10 = Mathf.FloorToInt ( flow / preDecrease );
			if ( base10 == 0 ) base10 = Mathf.CeilToInt ( flow / preDecrease );
			
			int remain = Mathf.Max ( 0, flow - base10 * ( int ) ( preDecrease ) );
			float increaseBase10 = remain / preDecrease;

			float accumulator = 0;

			while ( flow > 0 )
			{
				int count = base10;
				accumulator += increaseBase10;
				if ( accumulator >= 1 )
				{
					int add = Mathf.FloorToInt ( accumulator );
					count += add;
					accumulator -= add;
				}

				// Counts are bytes, so each drop is capped at 255 and the flow is reduced by the
				// capped amount.
				drops.Add ( new EntityDrop ( itemLow.Data, (byte)System.Math.Min(255,count) ) );
				
				flow -= System.Math.Min(255,count);
			}

			jobs.SetDrop ( drops );
		}
		else jobs.ClearDrop ();

		anim.SetBool("IsReady", !isCollected);
	}

	protected override void OnViewEnable ()
	{
		base.OnViewEnable ();
		
		if ((int)currentTreeState<4) PlayGrowAnim ( currentTreeState );
		Refresh();
	}

	public override JsonObject Serialize ()
	{
		var obj = base.Serialize ();
		if ( Player.IsDateChangedNow )
		{
			// A date change at save time grows the streak if the daily check holds, else resets
			// it, and marks today uncollected.
			InARow = Player.IsDaily ? InARow + 1 : 0;
			if ( InARow >= ClickerManager.Instance.DailyBonus.Length ) InARow = 0;
			IsCollected = false;
		}
		obj[ "cl" ] = IsCollected;
		obj[ "row" ] = InARow;
		obj[ "state" ] = (int)currentTreeState;
		return obj; 
	}
	public override void Deserialize ( JsonObject _data )
	{
		base.Deserialize(_data);
		jobs.ClearDrop();
		InARow = JSONHelper.Get < int > ( _data, "row", 0 );
		currentTreeState = (MoneyTreeState)JSONHelper.Get < int > ( _data, "state", 0 );

		if ( currentTreeState == MoneyTreeState.small )
		{
			jobs.OnProduceFinish += JobsOnOnProduceFinish;
		}
		else if ( currentTreeState == MoneyTreeState.big )
		{
			MoneyTreeController.OnAnimationFinish += OnAnimationFinish;
		}
		
		if ( Player.IsDateChanged )
		{
			InARow = Player.IsDaily ? InARow + 1 : 0;
			if ( InARow >= ClickerManager.Instance.DailyBonus.Length ) InARow = 0;
		}

		// The saved collected flag survives only when the date has not changed.
		isCollected = !Player.IsDateChanged && JSONHelper.Get<bool>(_data, "cl", false);
	}

	public EntityJob CurrentJob => jobs.GetCurrentJob ();
	
	public void StartTimer ()
	{
		// Only one job runs at a time; its end is handled by JobsOnOnProduceFinish.
		if ( CurrentJob == null )
		{
			if ( Length <= 0 ) jobs.AddJob ( Clocks.TillDaily );
			else jobs.AddJob ( Length );
			
			jobs.OnProduceFinish += JobsOnOnProduceFinish;
		}
	}

	private void JobsOnOnProduceFinish ( ComponentJobQueueData componentJobQueueData = null,
	                                     EntityJob             entityJob            = null )
	{
		if ( currentTreeState == MoneyTreeState.small )
		{
			PlayGrowAnim ( MoneyTreeState.middle );
		}
		
		// Unsubscribes itself so the handler runs once per subscription.
		jobs.OnProduceFinish -= JobsOnOnProduceFinish;
	}

	/// <summary>
	/// Sets the state, starts the timer for small and makes any state above none clickable. It also
	/// finds the controller lazily among the map object's children and shows the main interface
	/// tree button only for small.
	/// </summary>
	public void PlayGrowAnim ( MoneyTreeState state )
	{
		currentTreeState = state;
		
		if ( currentTreeState == MoneyTreeState.small )
		{
			StartTimer();
		}
		
		if ( currentTreeState > MoneyTreeState.none )
		{
			GetData< ComponentMapObjectData >().IsClickableSet(this, true,5);
		}
		
		if ( MoneyTreeController.Instance == null )
		{
			var mapData = GetData< ComponentMapObjectData >();
			if ( mapData != null && mapData.mapObject != null )
			{
				MoneyTreeController.Instance = mapData.mapObject.GetComponentInChildren<MoneyTreeController>();
			}
		}
		
		if ( MoneyTreeController.Instance != null )
		{
			MoneyTreeController.Instance.PlayGrow ( state );
		}

		if ( UIMainInterface.MainInterface != null )
		{
			UIMainInterface.MainInterface.MoneyTreeButton.Active = currentTreeState == MoneyTreeState.small;
		}
	}

	private void OnAnimationFinish ()
	{
		// Pays the gems and unsubscribes, so the reward is given once per subscription.
		Player.Current.Items.AddItem(Player.Current.Items.Gems.id, moneyTreeFirstReward, MoneyTreeController.Instance.gameObject, StatisticTag.DailyBonus,
		                             ProcessMethod.Craft, DisplayType.Normal);
		Refresh ();
		currentTreeState = MoneyTreeState.big_def;
		MoneyTreeController.OnAnimationFinish -= OnAnimationFinish;
	}
}

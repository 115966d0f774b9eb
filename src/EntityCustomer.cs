/*
 * Runs a customer NPC that appears once a level unlock is reached, takes generated citizen quests,
 * goes to a quest spot and waits out a cooldown after each completed quest before taking another.
 * A static constructor keeps a shared registry of live customers through the NPC create and
 * destroy events. Whenever the spawner's quest pool changes, it gives each registered customer, in
 * shuffled order, a chance to take or re-send to a quest. Quest slots are claimed and released
 * through CustomerSpawner: TakeQuest, OnViewEnable and Deserialize claim them, and CompleteQuest
 * and OnViewDisable free them. The cooldown deadline lives in nextTimer, is polled once a second
 * by a coroutine and is saved under "nxt". Entity state steers behaviour: IDLE stops the unit and
 * rejects the quest, UPGRADE forces a quest and arrives in place, and other states wander or head
 * for the quest.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

[RequireComponent(typeof (ComponentFilter))]
public class EntityCustomer : EntityNPC
{
    /// <summary>
    /// Filled and emptied only by the static constructor's NPC create and destroy handlers.
    /// </summary>
    private static List<EntityCustomer> customers = new List<EntityCustomer>();
    public static List<EntityCustomer> Customers { get { return customers; } }
    
    /// <summary>
    /// Database id of the fallback quest generator, used by Init only when the filter settings
    /// yield no TaskData.
    /// </summary>
    [Id(typeof(TaskDatabase)), SerializeField] private int generator = -1;
    [Tooltip("Уровень, с которого моб начинает быть видим")]
    public UnlockableValue ShowRequired;
    [Tooltip("Уровень, с которого моб начинает выдавать квесты")]
    public UnlockableValue QuestRequired;
    
    public TaskData Generator { get; private set; }
    /// <summary>
    /// The cooldown between quests is a quarter of the spawner's pool cooldown, rounded; a pool
    /// cooldown of 120 gives 30.
    /// </summary>
    private int QuestWaitTime { get { return Mathf.RoundToInt(CustomerSpawner.QuestPoolCooldown * 0.25f); } }
    private byte MaxCustomers { get { return CustomerSpawner.MaxCustomers; } }
    
    private UnitPath walkPath, questPath;
    /// <summary>
    /// Clocks.time at which the next quest may be taken; 0 means no deadline is pending.
    /// </summary>
    private long nextTimer;
    /// <summary>
    /// Handle of the running doTimer coroutine, kept so that StartTimer never starts a second one
    /// and so that Destroy and OnStateChanged can stop it.
    /// </summary>
    private Coroutine timer;
    private ComponentAnimatorData anim;
    
    public long NextTimer { get { return nextTimer; } }
    public override bool IsWaitingForQuest { get { return base.IsWaitingForQuest && CustomerSpawner.IsActive(this); } }

    protected override void Init ()
    {
        base.Init();

        anim = GetData<ComponentAnimatorData>();
        var filter = GetSettings<ComponentFilterSettings>();
        var entry = filter != null ? filter.GetValue<FilterDatabaseLocalData>() : null;
        if ( entry != null )
        {
            Generator = entry.Entry as TaskData;
        }
        else
        {
            Generator = null;
        }

        // Falls back to the serialized id when the filter has no entry or its entry is not a
        // TaskData.
        if ( Generator == null )
        {
            Generator = TaskDatabase.instance[generator];
        }

        ShowRequired.RequiredLevel = FilterValues.GetValue(EntityData, "ShowLevel", ShowRequired.RequiredLevel);
        // Max keeps the configured quest level as a floor that filter values can raise but not
        // lower; configured 3 and filter 2 gives 3.
        QuestRequired.RequiredLevel = Mathf.Max(QuestRequired.RequiredLevel, FilterValues.GetValue(EntityData, "QuestLevel", QuestRequired.RequiredLevel));

        // Init returning false means still locked; the handler then builds the view and plays a
        // puff at half the map object's height above it when the level is reached.
        if ( !ShowRequired.Init(Player) )
        {
            ShowRequired.OnUnlocked += () =>
            {
                ViewObjectCreate();
                ClickerObjectBase.PlayPuff(ViewObjectWorldPosition + Vector3.up * map.MapSize.y * 0.5f, "Puff");
            };
        }

        if ( !QuestRequired.Init(Player) )
        {
            QuestRequired.OnUnlocked += () => { TrySendToQuest(false); };
        }

        map.FocusOnTap = false;
    }
    /// <summary>
    /// Every condition must hold: no current quest, cooldown elapsed, quest level reached and a
    /// spawner position available for this customer.
    /// </summary>
    protected virtual bool CanTakeQuest ()
    {
        return
                Quest == null &&
                nextTimer <= Clocks.time &&
                QuestRequired.IsUnlocked() &&
                CustomerSpawner.CanTakePosition(this);
    }
    private bool isClearing=false;
    static EntityCustomer()
    {
        OnNPCCreate += ( _npc ) =>
                       {
                           if ( _npc is EntityCustomer )
                           {
                               Customers.Add(_npc as EntityCustomer);
                           }
                       };

        OnNPCDestroy += _npc =>
                        {
                            if ( _npc is EntityCustomer )
                            {
                                Customers.Remove(_npc as EntityCustomer);
                            }
                        };
        
       // Customers without a quest try to take one, and those that already have one are sent
       // toward its spot again.
       CustomerSpawner.OnQuestPoolChanged += _i =>
       {
           foreach ( var customer in Customers.ToList().Shuffle() )
           {
               if ( customer.Quest == null ) customer.TakeQuest();
               else customer.TrySendToQuest(false);
           }
       };
    }
    /// <summary>
    /// Unless forced, returns when CanTakeQuest fails; otherwise it generates a quest from
    /// Generator, claims a spawner position and passes whether the view is missing as the instant
    /// flag.
    /// </summary>
    private void TakeQuest ( bool _forced = false )
    {
        if ( !_forced && !CanTakeQuest() ) return;

        Quest = Player.Current.CitizenQuests.GenerateQuest(Generator);
        
        CustomerSpawner.TakePosition(this);
        TrySendToQuest(ViewObject == null);
    }
    /// <summary>
    /// On success, the happy animation runs on the view object when one exists.
    /// </summary>
    public override bool TryCompleteQuest ()
    {
        if (base.TryCompleteQuest())
        {
            if (ViewObject!=null)
            {
                ViewObject.StartCoroutineSafe(PlayHappy());
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Zeroing nextTimer first makes StartTimer set a fresh deadline from now rather than keep an
    /// older one.
    /// </summary>
    protected override void CompleteQuest ()
    {
        nextTimer = 0L;
        StartTimer();
        
        base.CompleteQuest();
        CustomerSpawner.FreePosition(this);
    }
    /// <summary>
    /// Stops walking, waits one frame, then three animation lengths, and resumes the walk path from
    /// its first point unless the customer is idle or has no walk path.
    /// </summary>
    private IEnumerator PlayHappy()
    {
        unit.StopWalking();
        anim.SwitchToState("Happy");
        yield return null;
        yield return new WaitForSeconds(anim.AnimationLength+anim.AnimationLength*2);
        if ( CurrentEntityState != EntityState.IDLE && walkPath != null )
        unit.MoveAround(walkPath, walkPath.GetFirst());
        else 
            unit.StopWalking();
    }
    /// <summary>
    /// Returns false when idle, quest-locked, without a view or quest, or not active in the
    /// spawner. Every arrival clears isMoving, resets clickability and fires onGlobalArrived, then
    /// onArrived.
    /// </summary>
    public override bool TrySendToQuest ( bool _instant )
    {
        if ( CurrentEntityState == EntityState.IDLE ) return false;
        if ( !QuestRequired.IsUnlocked () || ViewObject == null || Quest == null || !CustomerSpawner.IsActive ( this ) ) return false;

        // With no quest path the customer counts as arrived where it stands.
        if ( questPath == null )
        {
            isMoving = false;
            map.IsClickableReset ( this );
            onGlobalArrived.Execute ( this );
            onArrived.Execute ( this );
            return true;
        }

        if ( !_instant )
        {
            // A customer already standing on a quest path point arrives at once; otherwise it
            // walks, and OnStop detects the arrival.
            var overlapping = questPath.GetOverlapping ( ViewObjectWorldPosition );
            if ( overlapping == null )
            {
                unit.MoveAround ( questPath );
                isMoving = true;
            }
            else
            {
                unit.MoveAround ( questPath, overlapping );
                isMoving = false;
                map.IsClickableReset ( this );
                onGlobalArrived.Execute ( this );
                onArrived.Execute ( this );
            }
        }
        else
        {
            // The instant mode places the view at a random spot of a random quest point and
            // arrives there.
            var point = questPath.GetRandom().Point;
            ViewObjectPosition = point.GetRandomPoint ();
            unit.MoveAround ( questPath, point );
            isMoving = false;
            map.IsClickableReset ( this );
            onGlobalArrived.Execute ( this );
            onArrived.Execute ( this );
        }
        return true;
    }
    /// <summary>
    /// A null quest path makes TrySendToQuest arrive in place, and a null walk path disables
    /// wandering.
    /// </summary>
    public void SetPath ( UnitPath _questPath, UnitPath _walkPath )
    {
        walkPath = _walkPath;
        questPath = _questPath;
    }
    private void StartTimer ()
    {
        // A positive deadline, such as one loaded from save, is kept; only 0 or less gets now plus
        // QuestWaitTime.
        if ( nextTimer <= 0L ) nextTimer = Clocks.time + QuestWaitTime;
        if ( CurrentEntityState != EntityState.IDLE ) map.IsClickableSet ( this, false, 5 );

        if ( timer == null )
        {
            timer = Controller.StartCoroutineSafe ( doTimer () );
        }
    }
    /// <summary>
    /// Skips one frame, then checks once a second until the deadline passes. It then tries
    /// TakeQuest, which can still refuse, and clears the deadline and the handle so that a later
    /// StartTimer can start again.
    /// </summary>
    private IEnumerator doTimer ()
    {
        yield return null;
        WaitForSeconds waiter = new WaitForSeconds(1f);
        while ( nextTimer > Clocks.time ) yield return waiter;

        TakeQuest();
        nextTimer = 0L;
        timer = null;
    }
    protected override void OnStop ( Unit _unit )
    {
        // A stop off the quest path while moving returns early with no reminder; a stop on a path
        // point raises arrival and plays a bell.
        if ( isMoving )
        {
            var overlapping = questPath.GetOverlapping ( ViewObjectWorldPosition );
            if ( overlapping == null ) return;

            isMoving = false;
            map.IsClickableReset ( this );
            onGlobalArrived.Execute ( this );
            onArrived.Execute ( this );
            AudioController.Play ( "bell" );
        }

        // Waiting, non-idle customers are reminded of their quest on every stop.
        if ( IsWaitingForQuest && CurrentEntityState != EntityState.IDLE )
            onQuestRemind.Execute ( this, Quest );
    }
    protected override GameObject ViewObjectInstantiate ( EntityData _entity )
    {
        // Locked customers get no view object, so they stay unseen until ShowRequired unlocks.
        if ( !ShowRequired.IsUnlocked () ) return null;
        return base.ViewObjectInstantiate ( _entity );
    }
    public override void Destroy( bool _isClearing = false, bool _removeViewObject = true)
    {
        // Stops the cooldown and drops the unlock handlers before base destruction; isClearing
        // lets OnViewDisable keep the spawner position during a clear.
        if ( timer != null ) Controller.StopCoroutine ( timer );

        ShowRequired.Unsubscribe ();
        QuestRequired.Unsubscribe ();
        
        isClearing = _isClearing;
        base.Destroy ( _isClearing, _removeViewObject );
    }

    protected override void OnViewEnable ()
    {
        base.OnViewEnable ();

        // When a view appears, a non-idle customer tries for a quest and claims its position. If
        // it cannot be sent to the quest, it is placed at a random spot of a random walk point and
        // wanders from there.
        if ( CurrentEntityState != EntityState.IDLE )
        {
            TakeQuest();

            if ( Quest != null && CustomerSpawner.CanTakePosition ( this ) )
            {
                CustomerSpawner.TakePosition ( this, true );
            }

            if ( !TrySendToQuest ( true ) && walkPath != null )
            {
                map.IsClickableSet ( this, false, 5 );

                var point = walkPath.GetRandom ().Point;
                if ( point != null )
                {
                    ViewObjectPosition = point.GetRandomPoint ();
                    unit.MoveAround ( walkPath, point );
                }
            }
        }
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        if ( !isClearing ) CustomerSpawner.FreePosition(this);
    }

    public void PlayHello ( Sprite needsIcon = null )
    {
        unit.StopWalking ();
        unit.appearance.PlayCustomAnimation ( "Hello", true );
        // The reminder fires only when both a quest and an icon are given.
        if (Quest != null && needsIcon != null) onQuestRemind.Execute(this, Quest);
    }
    protected override void StartMoving()
    {
        if ( CurrentEntityState == EntityState.IDLE ) return;
        
        base.StartMoving();

        // Unlike OnViewEnable, this wanders from a random walk point without teleporting the view.
        if ( !TrySendToQuest ( false ) && walkPath != null )
        {
            map.IsClickableSet ( this, false, 5 );

            var point = walkPath.GetRandom ().Point;
            if ( point != null )
            {
                unit.MoveAround ( walkPath, point );
            }
        }
    }

    public override void Deserialize ( JsonObject _data )
    {
        base.Deserialize ( _data );

        // A loaded quest is kept only when the customer is non-idle, quest-unlocked and able to
        // take a position; otherwise the quest is force-rejected.
        nextTimer = 0L;
        if ( Quest != null )
        {
            if ( CurrentEntityState != EntityState.IDLE && QuestRequired.IsUnlocked () && CustomerSpawner.CanTakePosition ( this, true ) )
            {
                CustomerSpawner.TakePosition ( this, true );
            }
            else
            {
                Player.CitizenQuests.forceReject ( Quest );
                Quest = null;
            }
        }
        else
        {
            // With no quest, the saved deadline is restored, defaulting to now, so a missing "nxt"
            // lets the timer fire after one frame.
            nextTimer = JSONHelper.Get <long> ( _data, "nxt", Clocks.time );
            StartTimer ();
        }
    }
    public override JsonObject Serialize ()
    {
        var obj = base.Serialize ();

        // Only a deadline at or after now is written, so elapsed cooldowns and the 0 value are not
        // saved.
        if ( nextTimer >= Clocks.time ) obj[ "nxt" ] = nextTimer;

        return obj;
    }

    protected override EntityState OnStateChanged ( EntityState _newState )
    {
        // Leaving IDLE cancels any pending cooldown and its coroutine.
        if ( CurrentEntityState == EntityState.IDLE && _newState != EntityState.IDLE )
        {
            nextTimer = 0L;
            if ( timer != null ) Controller.StopCoroutine ( timer );
            timer = null;
        }

        return base.OnStateChanged ( _newState );
    }
    protected override void OnAfterStateChanged ( EntityState _newState )
    {
        // Skipped while initializing or without a view, so loading does not trigger movement or
        // quests.
        if ( ViewObject == null || IsInitializing ) return;
        switch ( _newState )
        {
            case EntityState.IDLE:
                {
                    unit.Stop();
                    TryRejectQuest ();
                    map.IsClickableReset ( this );
                    break;
                }
            case EntityState.UPGRADE:
                {
                    // UPGRADE forces a quest regardless of CanTakeQuest, treats the customer as
                    // arrived in place and reminds of the quest.
                    if ( Quest == null ) TakeQuest ( true );
                    
                    isMoving = false;
                    map.IsClickableReset ( this );
                    onGlobalArrived.Execute ( this );
                    onArrived.Execute ( this );
                    onQuestRemind.Execute ( this, Quest );
                    break;
                }
            default:
                {
                    // Other states start wandering or walking and, once the player is loaded, try
                    // to take and reach a quest.
                    StartMoving();
                    if (Player.Loaded)
                    {
                        TakeQuest(false);
                        TrySendToQuest(false);
                    }
                    break;
                }
                    
        }
    }
}

/*
 * Runs a farm plot that grows plantable resources through its job queue and animates growth
 * stages, the ready state and harvests. Static helpers check whether a seed item is gone
 * everywhere: they look at the player's stock, then at every farm's current job and pending drops
 * for that item.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

[ RequireComponent ( typeof ( ComponentJobQueue ), typeof ( ComponentAnimator ), typeof ( ComponentMapObject ) ) ]
public class EntityFarm : EntityBase
{
    /// <summary>
    /// True only for a plantable resource whose consumed Count uses up the whole stock while no
    /// farm grows or holds it; holding 3 and consuming 3 passes, consuming 2 does not.
    /// </summary>
    public static bool IsLastSeed ( Item _itemsConsumed, Player _player = null )
    {
        if ( _itemsConsumed.Category != ItemCategory.Resource || !_itemsConsumed.Data.plantable ) return false;
        if ( _player == null ) _player = Player.Current;

        if ( _player.Items.ItemCount ( _itemsConsumed.id ) <= 0 ) return false;
        if ( _player.Items.ItemCount ( _itemsConsumed.id ) - _itemsConsumed.Count > 0 ) return false;

        List < EntityFarm > farms = _player.Entities.GetEntities < EntityFarm > ();

        for ( int i = 0; i < farms.Count; i++ )
        {
            var entityJob = farms[ i ].jobs.GetCurrentJob ();
            if ( entityJob != null && entityJob.AsItem == _itemsConsumed.Data ) return false;

            EntityDrop[] drops = farms[ i ].jobs.GetDrop ();
            for ( int j = 0; j < drops.Length; j++ )
            {
                if ( drops[ j ].AsItem == _itemsConsumed.Data ) return false;
            }
        }

        return true;
    }
    
    public static bool IsAllSpent ( int _itemsConsumedId, Player _player = null )
    {
        return IsAllSpent ( ItemDatabase.instance[ _itemsConsumedId ], _player );
    }
    public static bool IsAllSpent ( Item _itemsConsumed, Player _player = null )
    {
        return IsAllSpent ( _itemsConsumed.Data, _player );
    }
    /// <summary>
    /// Checks after consumption: the stock is already 0 and no farm job or drop has the item.
    /// </summary>
    public static bool IsAllSpent ( ItemData _itemsConsumed, Player _player = null )
    {
        if ( _itemsConsumed.category != ItemCategory.Resource || !_itemsConsumed.plantable ) return false;
        if ( _player == null ) _player = Player.Current;

        if ( _player.Items.ItemCount ( _itemsConsumed.id ) > 0 ) return false;

        List < EntityFarm > farms = _player.Entities.GetEntities < EntityFarm > ();

        for ( int i = 0; i < farms.Count; i++ )
        {
            var entityJob = farms[ i ].jobs.GetCurrentJob ();
            if ( entityJob != null && entityJob.AsItem == _itemsConsumed ) return false;

            EntityDrop[] drops = farms[ i ].jobs.GetDrop ();
            for ( int j = 0; j < drops.Length; j++ )
            {
                if ( drops[ j ].AsItem == _itemsConsumed ) return false;
            }
        }

        return true;
    }

    protected ComponentJobQueueData jobs;
    protected ComponentAnimatorData anims;

    protected override void Init()
    {
        base.Init ();
        
        jobs = GetData< ComponentJobQueueData > ();
        anims = GetData < ComponentAnimatorData > ();
        
        jobs.OnProduceUpdate += OnGrowUpdate;
        jobs.OnDropClaimed += OnHarvest;
        var map = GetData < ComponentMapObjectData > ();
        map.OnSelectFirst += _b => SowOrHarwestInterface.Open ( this );
        map.OnSelectSecond += _b => SowOrHarwestInterface.Open ( this );
    }
    public bool IsReady() { return jobs.GotDrop (); }
    /// <summary>
    /// Idle means neither a job in progress nor a drop waiting.
    /// </summary>
    public virtual bool IsIdle () { return !jobs.GotJob () && !jobs.GotDrop (); }

    public bool IsWorking () { return jobs.GotJob(); }

    protected virtual void OnGrowUpdate ( ComponentJobQueueData d, EntityJob jobData )
    {
        ItemData jobItem = ItemDatabase.instance[ jobData.ID ];
        // The stage runs 1 to 3 over a job: with a 90-second recipe and 90 seconds left, 3*89/90
        // truncates to 2, giving 1; with 1 second left it gives 3.
        int stage = 3 - (int) ( 3f * ( jobData.endingTime - Clocks.time - 1 ) / jobItem.GetRecipe(this).Time );

        anims.SwitchToState("grow_"+jobItem.name+"_" + stage);
    }
    
    protected virtual void OnHarvest( ComponentJobQueueData _componentJobQueueData, EntityDrop _drop )
    {
        // Sets NONE, then plays the harvest animation named after the dropped item.
        CurrentEntityState = EntityState.NONE;
        anims.SwitchToState("harvest_"+_drop.AsItem.name);
    }

    protected override EntityState OnStateChanged( EntityState _newState)
    {
        // Without a view nothing is animated. PRODUCE shows the current stage, and NONE or IDLE
        // shows the first drop's ready animation or idle; the state is returned unchanged.
        if ( ViewObject == null ) return _newState;

        switch(_newState)
        {
            case EntityState.PRODUCE:
            {
                OnGrowUpdate ( jobs, jobs.GetCurrentJob () );
                break;
            }
            case EntityState.NONE:
            case EntityState.IDLE:
            {
                var drops = jobs.GetDrop();
                if (drops.Length>0)
                {
                    ItemData drop = drops[0].AsItem;
                    anims.SwitchToState("ready_"+drop.name);
                }
                else anims.SwitchToState("idle");
                break;
            }
        }

        return _newState;
    }

}

/*
 * A non-draggable map entity with a hungry, not-ready animator. When tapped outside its idle state
 * it shows the icon and minimum level of a required building, halts its walking and plays a click
 * animation.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

public class _EntityCutscenePanda : EntityBase
{
    protected ComponentAnimatorData Anim;
    protected ComponentMapObjectData Map;

    protected Unit unit;

    private EntityData RequiredBuilding;

    protected override void Init()
    {
        Map = GetData<ComponentMapObjectData>();
        Map.IsDraggable = false;
        Map.IsDynamic = true;

        Anim = GetData<ComponentAnimatorData>();
        Anim.SetBool("IsHungry", true);
        Anim.SetBool("IsReady", false);

        Map.OnSelectSecond += _b =>
        {
            if (CurrentEntityState != EntityState.IDLE)
            {
                Bubbles.ShowIcon(BubbleNode, RequiredBuilding.icon, 2f);
                SoaringText.instance.Init(RequiredBuilding.GetMinLevel());
                unit.StopWalking();
                Anim.SetTrigger("Click");
            }
        };

        // Assigned after the click handler is registered; the handler reads it only when a later
        // tap arrives.
        RequiredBuilding = EntityData.shopPacks.First<EntityBuildData>(null).Parent;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        var obj = Instantiate(_entity.prefab);
        // Reuses the prefab's Unit or adds one.
        unit = obj.GetComponent<Unit>() ?? obj.gameObject.AddComponent<Unit>();
        unit.InitManual();
        return unit.gameObject;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        Anim.SwitchToState("Sad1");
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        // Any state change halts walking and keeps the requested state.
        if (unit != null)
            unit.StopWalking();
        return _newState;
    }
}

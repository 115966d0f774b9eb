/*
 * Computes area unlock price, reward and time from configurable expressions of the area's size S
 * and, for price and time, T, the total size already opened in the same group. Per-area custom
 * values take precedence when present. The unlockable check tests the player's level before
 * neighbour availability, and null means the area may be opened.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using ML.Engine.Utility;
using UnityEngine;

public class AreaInfoBySize : AreaInfoController
{
    public static AreaInfoBySize Instance;

    [Tooltip("Цена очистки\nS:Площадь территории\nT:Суммарная площадь открытых территорий")]
    [SerializeField]
    List<ItemDynamic> areaPrice = new List<ItemDynamic>();

    [Tooltip("Время очистки\nS:Площадь территории\nT:Суммарная площадь открытых территорий")]
    [SerializeField]
    [ExpressionArgument("S", 1d, "Площадь территории")]
    [ExpressionArgument("T", 1d, "Суммарная площадь всех открытых территорий")]
    Expression UnlockTime = new Expression("(S + T/50) * 180");

    [Tooltip("Награда за очистку\nS:Площадь территории")]
    [SerializeField]
    List<ItemDynamic> areaReward = new List<ItemDynamic>();

    #region IAreaInfoController implementation

    public override string GetAreaUnlockable(Area _area)
    {
        if (Player.Current.level < _area.Level)
            return string.Format(Language.Get("Level_needed"), _area.Level);
        if (!_area.EnabledForOpen)
            return Language.Get("NeighboursFirst");
        return null;
    }

    public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
    {
        if (_customPrice != null && _customPrice.Count > 0)
            return _customPrice;
        var result = new List<Item>();
        var argSpace = new Expression.Arg("S", _area.Space);
        var argTotalSpace = new Expression.Arg("T", TotalSpaceUnlocked(_area.GroupMask));
        foreach (var itemDynamic in areaPrice)
        {
            var item = itemDynamic.AsItem(argSpace, argTotalSpace);
            // Items that evaluate to a zero or negative count are left out of the price.
            if (item.Count > 0)
                result.Add(itemDynamic.AsItem(argSpace, argTotalSpace));
        }
        return result;
    }

    public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
    {
        if (_customReward != null && _customReward.Count > 0)
            return _customReward;
        var result = new List<Item>();
        var argSpace = new Expression.Arg("S", _area.Space);
        foreach (var itemDynamic in areaReward)
        {
            result.Add(itemDynamic.AsItem(argSpace));
        }
        return result;
    }

    public override int GetAreaUnlockTime(Area _area, int _customTime)
    {
        // Any non-negative custom time wins, including zero; a negative value selects the formula.
        if (_customTime >= 0)
            return _customTime;
        // The float result is truncated toward zero by the int cast.
        return (int)UnlockTime.Evaluate(new Expression.Arg("S", _area.Space), new Expression.Arg("T", TotalSpaceUnlocked(_area.GroupMask)));
    }

    #endregion

    /// <summary>
    /// Sums Space over opened areas, skipping default-unlocked ones, plus areas whose timer is
    /// running; the group mask must match exactly rather than just share bits.
    /// </summary>
    static float TotalSpaceUnlocked(uint _mask)
    {
        float result = 0f;
        foreach (var area in AreaManager.instance.AreasUnlocked)
            if (!area.UnlockedByDefault && area.GroupMask == _mask)
                result += area.Space;
        foreach (var area in AreaManager.instance.AreasInProgress)
            if (area.GroupMask == _mask)
                result += area.Space;
        return result;
    }
}

/*
 * Supplies area unlock price, reward and time from a fixed table, stepping through it by how many
 * areas have been opened, so each new opening reads the next entry whichever area it is.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;

public class AreaInfoByOrder : AreaInfoController
{
    public static AreaInfoByOrder Instance;

    public StringLocale PopulationNeedTag = "population_need";
    public StringLocale LevelNeededTag = "Level_needed";

    [Tooltip("Газонокосильщик")]
    [SerializeField]
    EntityData mower;

    [Tooltip("Ограждение территории")]
    [SerializeField]
    GameObject areaFencePrefab;

    [Serializable]
    public class UnlockInfo
    {
        public int Level;
        public int UnlockTime;
        public List<Item> Price = new List<Item>();
        public List<Item> Rewards = new List<Item>();
    }

    [HideInPlay]
    public int AreasUnlocked;
    public UnlockInfo[] OrderedInfo = new UnlockInfo[1];
    /// <summary>
    /// The index counts unlocked plus in-progress areas minus those unlocked by default. For
    /// example, 5 unlocked, 1 in progress and 3 default gives entry 3, which is passed through
    /// GetClamped.
    /// </summary>
    public UnlockInfo CurrentInfo
    {
        get { return OrderedInfo.GetClamped(AreaManager.instance.AreasUnlocked.Count + AreaManager.instance.AreasInProgress.Count - AreaManager.instance.UnlockedByDefaultCount); }
    }

    #region IAreaInfoController implementation

    public override string GetAreaUnlockable(Area _area)
    {
        return null;
    }

    public override List<Item> GetAreaPrice(Area _area, List<Item> _customPrice)
    {
        // A non-empty custom price overrides the table entry; with no entry an empty list is
        // returned.
        return CurrentInfo == null? new List<Item>(): (_customPrice.Count > 0 ? _customPrice : CurrentInfo.Price);
    }

    public override List<Item> GetAreaReward(Area _area, List<Item> _customReward)
    {
        return CurrentInfo == null ? new List<Item>() : (_customReward.Count > 0 ? _customReward : CurrentInfo.Rewards);
    }

    public override int GetAreaUnlockTime(Area _area, int _customTime)
    {
        return CurrentInfo == null ? 0 : CurrentInfo.UnlockTime;
    }
    #endregion
}

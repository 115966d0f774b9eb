using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK.Quests
{
	public enum QuestType { Citizen, Board, Boat }

	public enum QuestRewardVisibility { Normal }

	/// A quest template: the items it may ask for and the items it may reward, in one category.
	public class TaskData : DatabaseEntry
	{
		public QuestType Category;
		public List<int> Needs = new List<int>();
		public RewardList RewardList = new RewardList();
	}

	/// The items a task may reward, kept as item ids.
	[Serializable]
	public class RewardList
	{
		public List<int> Items = new List<int>();

		public List<ItemData> GetItems()
		{
			return Items.ConvertAll(id => ItemDatabase.instance[id]);
		}
	}
}

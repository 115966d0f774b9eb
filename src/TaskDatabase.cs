/*
 * Database of task entries plus per-category generation settings. Each CategorySettings holds
 * Expression formulas for the size and price of tasks and rewards, item counts, selection weights
 * and drop probability. The ExpressionArgument attributes name the variables each formula may use,
 * with defaults, such as player level, item level, price, experience and the order's fixed random
 * value. Lookups cast every entry to TaskData, so the list must hold only tasks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using ML.Engine.Utility;


public class TaskDatabase : Database
{
	/// <summary>
	/// One currency reward: the item type, how it is shown, and a price formula over item price P
	/// and count C. With defaults P 10 and C 1, the default P * C gives 10.
	/// </summary>
	[Serializable]
	public class CurrencyReward
	{
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("C", 1, "Количество текущих товаров")]
		public Expression PriceFormula = new Expression("P * C");

		public ItemData Type;
		public QuestRewardVisibility Visibility = QuestRewardVisibility.Normal;

		/// <summary>
		/// Keeps the field initializers' defaults.
		/// </summary>
		public CurrencyReward()
		{

		}
		/// <summary>
		/// Replaces the default formula with one built from the given text.
		/// </summary>
		public CurrencyReward(ItemData _item, string _expression)
		{
			Type = _item;
			PriceFormula = new Expression(_expression);
		}
	}

	/// <summary>
	/// Generation settings tagged with the QuestType they apply to.
	/// </summary>
	[Serializable]
	public class CategorySettings
	{
		public QuestType Category;
		public List<CurrencyReward> CurrencyRewards = new List<CurrencyReward>();

		/// <summary>
		/// Reward formulas use player level L and the order's fixed random value R; some also use
		/// item level, price, experience and space.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression RewardPositionsMax = new Expression("1");

		/// <summary>
		/// The default 2 + R * 2 gives 4 with R at its default of 1.
		/// </summary>
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		public Expression RewardSize = new Expression("2 + R * 2");

		/// <summary>
		/// S and SF are the item's share of space and the order's total space, and PF is the
		/// estimated value of the whole order.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("SF", 4, "Общее количество места в заказе")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("PF", 100, "Ориентировачная стоимость всего заказа")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression RewardItemCount = new Expression("1");

		/// <summary>
		/// Estimated unit price of a reward item; per its tooltip, unusual values move the item
		/// count outside the price optimization.
		/// </summary>
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
		public Expression RewardPositionPrice = new Expression(string.Empty);

		/// <summary>
		/// Weight for picking a random reward item from the stock count C, active requests A and
		/// base weight W; per its tooltip, setting it can cause stutters.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("C", 1, "Количество данного товара на складе")]
		[ExpressionArgument("A", 1, "Количество активных запросов на данный товар")]
		[ExpressionArgument("W", 1, "Вес товара")]
		[Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
		public Expression RewardWeightFormula = new Expression(string.Empty);

		/// <summary>
		/// Task-side formulas for overall price, size and maximum positions, all from L and R.
		/// </summary>
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		public Expression TaskPrice = new Expression("50 + 25*(R*3+L^1.3)");

		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskSize = new Expression("3 + 0.5*(L^0.5)");

		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskPositionsMax = new Expression("4");

		/// <summary>
		/// The default PF * S / (SF * P) divides the order's estimated value by the item's share of
		/// space and its price. With defaults 100 * 1 / (4 * 10), it gives 2.5 items. Unlike the
		/// reward count, this formula can also use the per-item random value r.
		/// </summary>
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("SF", 4, "Общее количество места в заказе")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("PF", 100, "Ориентировачная стоимость всего заказа")]
		[ExpressionArgument("r", 0.5, "Уникальная случайная величина.")]
		public Expression TaskItemCount = new Expression("PF * S / (SF * P)");
		/// <summary>
		/// Task-side counterpart of RewardPositionPrice, with the same variables.
		/// </summary>
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
		public Expression TaskPositionPrice = new Expression(string.Empty);

		/// <summary>
		/// Task-side counterpart of RewardWeightFormula, with the same variables.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("C", 1, "Количество данного товара на складе")]
		[ExpressionArgument("A", 1, "Количество активных запросов на данный товар")]
		[ExpressionArgument("W", 1, "Вес товара")]
		[Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
		public Expression TaskWeightFormula = new Expression(string.Empty);

		/// <summary>
		/// The default 0.25 + R * 0.25 gives 0.5 with R at 1; P and PF are the order's actual and
		/// estimated total price.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("P", 65, "Общая цена заказа.")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("PF", 75, "Расчетная цена заказа.")]
		public Expression ItemDropProbability = new Expression("0.25 + R*0.25");
	}

	public List<CategorySettings> Settings = new List<CategorySettings>();

    public TaskDatabase()
	{
		
	}

    /// <summary>
    /// Casts the base lookup, so the entry under that id must be a TaskData.
    /// </summary>
    public TaskData this[int id]
    {
        get { return (TaskData)base[id]; }
    }


    public List<DatabaseEntry> GetByCategory(QuestType cat)
    {
        return entries.FindAll(e => ((TaskData)e).Category == cat);
    }
    /// <summary>
    /// Matches tasks whose category is any of the given ones; an empty array yields an empty list.
    /// </summary>
    public List<DatabaseEntry> GetByCategory(params QuestType[] cat)
    {
        return entries.FindAll(e => cat.Contains(((TaskData)e).Category));
    }

    /// <summary>
    /// Lists, in entry order, the tasks whose reward items include the given item.
    /// </summary>
    public List<TaskData> GetProducers(ItemData _item)
    {
        List<TaskData> taskList = new List<TaskData>();
        foreach (TaskData task in entries)
        {
            if (task.RewardList.GetItems().Contains(_item))
            {
                taskList.Add(task);
            }
        }
        return taskList;
    }

    public static TaskDatabase instance
    {
        get { return DataManager.tasks; }
    }

    /// <summary>
    /// The index is cast to QuestType; a value with no named member gives its number as text.
    /// </summary>
    public override string GetCategory(byte _index)
    {
        return ((QuestType)_index).ToString();
    }
}

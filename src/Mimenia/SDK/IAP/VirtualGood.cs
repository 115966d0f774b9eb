/*
 * Serializable bank offer that turns its stored fields into display and purchase values. The price
 * string comes from the store when one was loaded, otherwise from the local fallback. The amount
 * is scaled by the player's level, and the tag is qualified by the current bundle.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using ML.Engine.Utility;

namespace Mimenia.SDK.IAP
{
    [Serializable]
    public class VirtualGood
    {
        public float _price;
        public string _tag;
        public string page;
        /// <summary>
        /// Not serialized, so it is true again on every load until store setup clears it.
        /// </summary>
        [NonSerialized] public bool canPurchase = true;
        public bankPromoIcons showBanner;
        public Expression amountExpression = new Expression("1");
        [Tools.IdAttribute(typeof(ItemDatabase))] public int id;
        public List<Item> bonusItems = new List<Item>();
        
        private string loadedPrice = string.Empty;
        
        public string price
        {
            // With no store string loaded, the fallback combines the local price and currency:
            // `_price` 4.99 with no currency gives "4.99 $".
            get { return string.IsNullOrEmpty(loadedPrice) ? $"{_price} {currency}" : loadedPrice; }
            set { loadedPrice = value; }
        }

        private string _currency = string.Empty; // Пустая строчка — от магазина
        public string currency
        {
            get { return string.IsNullOrEmpty(_currency) ? "$" : _currency; }
            set { _currency = value; }
        }

        /// <summary>
        /// Evaluates the expression with L set to the current level, then truncates to int. With
        /// the default "1" the result is always 1.
        /// </summary>
        public int amount => (int)amountExpression.Evaluate(new Expression.Arg("L", Player.Current.level));

        public string tag => _tag + "." + Config.CurrentBundle.identifier;

        public string icon
        {
            get
            {
                // Maps the promo enum to a sticker sprite name. Any other value gives an empty
                // string, meaning no sticker.
                switch (showBanner)
                {
                    case bankPromoIcons.BEST: return "stiker_best";
                    case bankPromoIcons.HIT: return "stiker_hit";
                    case bankPromoIcons.HOT: return "stiker_hot";
                    case bankPromoIcons.NEW: return "stiker_new";
                    default: return string.Empty;
                }
            }
        }
    }
}

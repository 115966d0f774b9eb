/*
 * Keeps the player's purchase log and running spend, and checks each new receipt with a Firebase
 * callable function. `RegisterPurchase` queues a receipt as Pending and starts `Validate`. A Valid
 * result adds the bundle price to `crudeLTV`, fires the validated-purchase trigger and saves the
 * player. Pending receipts are retried after a profile load and when the app resumes. Gem spending
 * is tracked from item updates and combined with level in `spendingPower`. Everything persists
 * through `Serialize`/`Deserialize`.
 */
using System;
using System.Collections.Generic;
using Firebase.Functions;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>Общее количество потраченных игроком денежных средств</summary>
    public class PlayerValue : PlayerStored
    {
        /// <summary>Сокращённое именование сохранения в профиле игрока</summary>
        public const string NameShort = "ltv";

        /// <summary>Расширенное именование сохранения в профиле игрока</summary>
        public const string NameFull = "Life Time Value";
        
        /// <summary>
        /// Stored as its int value under "st", so the order of the members matters for saved data.
        /// </summary>
        public enum PurchaseStatus
        {
            /// <summary>В очереди на проверку</summary>
            Pending,
            /// <summary>Чек прошёл проверку</summary>
            Valid,
            /// <summary>Проверка чека дала ложный результат</summary>
            NotValid,
        }

        /// <summary>
        /// Триггер для отслеживания подтверждённых покупок
        /// </summary>
        public static Action<string, float, string> OnPurchaseValidated;
        
        /// <summary>Количество денег потраченных на данный момент</summary>
        protected float crudeLTV;

        /// <summary>Общий лог транзакций игрока</summary>
        protected List<PurchaseData> PurchaseList = new List<PurchaseData>();

        // Сумма всех затрат с этого кошелька и в рекламе
        private int gemsSpent = 0;

        /// <summary>
        /// Evaluated in `spendingPower` with L as the player's level and S as `gemsSpent`.
        /// </summary>
        [SerializeField, Tooltip("Формула, определяющая процент ДНК кашалота у пользователя.")]
        [ML.Engine.Utility.ExpressionArgument("L", 1, "Player level")]
        [ML.Engine.Utility.ExpressionArgument("S", 0, "Gems spent")]
        private ML.Engine.Utility.Expression whaleDefiner;

        /// <summary>Количество денег потраченных на данный момент не пересчитанное из доллариоля в доллары</summary>
        public float CrudeLTV => crudeLTV;

        /// <summary>Игрок сделал хотя бы одну покупку</summary>
        public bool isPaying => PurchaseList.FindAll(p => p.status == PurchaseStatus.Valid).Count > 0;

        /// <summary>Игрок пытался читерить покупку</summary>
        public bool isCheating => PurchaseList.FindAll(p => p.status == PurchaseStatus.NotValid).Count > 0;

        void Awake()
        {
            // Subscribes to the global item-update and player-load events from this component.
            PlayerItems.ItemsUpdatedEventGlobal += updateSpending;
            Player.OnLoaded += CheckOldPurchases;
        }

        /// <summary>
        /// Only on resume, when `pause` is false, are pending receipts rechecked.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (!pause)
                CheckOldPurchases();
        }

        /// <summary>
        /// Регистрация покупки с проверкой подлинности чека
        /// </summary>
        /// <param name="_product">Покупка сделанная игроком в приложении</param>
        public void RegisterPurchase(PurchaseData _product)
        {
            // The status is forced back to Pending so that `Validate`'s guard lets this entry
            // through.
            _product.status = PurchaseStatus.Pending;
            PurchaseList.Add(_product);
            Validate(_product);
        }

        /// <summary>
        /// Проверка чека покупки в App Store
        /// </summary>
        /// <remarks>@see https://developer.apple.com/documentation/storekit/in-app_purchase/validating_receipts_with_the_app_store</remarks>
        private async void Validate(PurchaseData _product)
        {
            // Only Pending entries with a receipt are sent. Validated entries have their receipt
            // cleared, so they never go out again.
            if (_product.status != PurchaseStatus.Pending || string.IsNullOrEmpty(_product.receipt))
                return;
            
            var func = FirebaseFunctions.DefaultInstance.GetHttpsCallable("validate");
            string response 
                = await func.CallAsync(_product.receipt).ContinueWith(task => (string)task.Result.Data);
            
            // The same check is repeated after the await, because another `Validate` call on this
            // entry, started by `CheckOldPurchases`, may have finished first. Without it one
            // purchase could be counted twice.
            if (_product.status != PurchaseStatus.Pending || string.IsNullOrEmpty(_product.receipt))
                return;
            
            // The receipt is cleared before the result is applied. `PurchaseData.Serialize` then
            // omits it, and no later call will resend it.
            _product.receipt = string.Empty;
            if (response == "1")
            {
                // Raised with the package tag, localized price and currency code, before the
                // status is set to Valid.
                OnPurchaseValidated?.Execute(_product.packageId, _product.localizedPrice, _product.isoCurrencyCode);
                _product.status = PurchaseStatus.Valid;
                var item = BankBundles.getByTag(_product.packageId);
                // The spend grows by the bundle's local `_price`, not the localized price. An
                // unknown tag adds 1.
                if (item != null)
                    crudeLTV += item._price;
                else
                    crudeLTV += 1f;
            }
            else
                _product.status = PurchaseStatus.NotValid;

            // Здесь всегда сохраняем (из-за моментальной валидации сервером а не постепенной с http)
            Player.Save(true, false);
        }

        /// <summary>При запуске или переподключении к интернету пытаась проверить неподтверждённые транзакции</summary>
        void CheckOldPurchases(Player dummy = null, bool isFirstLoad = false)
        {
            // Skipped on the first profile load and when there is no network. Entries stay Pending
            // for a later attempt.
            if (isFirstLoad || Application.internetReachability == NetworkReachability.NotReachable)
                return;

            foreach (PlayerValue.PurchaseData purchaseData in PurchaseList)
            {
                if (purchaseData.status == PlayerValue.PurchaseStatus.Pending && !string.IsNullOrEmpty(purchaseData.receipt))
                    Validate(purchaseData);
            }
        }

        private void updateSpending (Player _player, int _id, int _count, Plugins.StatisticTag _tag)
        {
            // Counts only changes to the bank currency item for the current player.
            if (!_player.IsCurrent() || _id != ItemDatabase.instance.bankCurrency.id)
                return;

            gemsSpent += _count;
        }
        
        /// <summary>
        /// The whale formula's result is multiplied by 5 for paying players. A formula value of 10
        /// gives 50 for a payer and 10 otherwise.
        /// </summary>
        public double spendingPower => whaleDefiner.Evaluate(
            new ML.Engine.Utility.Expression.Arg("L", Player.Current.level), 
            new ML.Engine.Utility.Expression.Arg("S", gemsSpent)) * (isPaying ? 5f : 1f);
        
        /// <summary>Преобразование данных класса в JSON</summary>
        /// <returns>JSON представление класса</returns>
        public override JsonObject Serialize()
        {
            var result = new JsonObject();
            result.Add(NameShort, crudeLTV);
            result.Add("gem", gemsSpent);
            // The "iaps" key is written only when the log has entries. `Deserialize` then keeps
            // the current list when the key is absent.
            if (PurchaseList.Count > 0)
            {
                var purchaseArray = new JsonArray();
                foreach (var purchase in PurchaseList)
                    purchaseArray.Add(purchase.Serialize());
                result.Add("iaps", purchaseArray);
            }
            return result;
        }

        /// <summary>Восстановление данных класса из JSON</summary>
        /// <param name="_data">JSON представление класса</param>
        public override void Deserialize([CanBeNull] JsonObject _data)
        {
            // A null object leaves all current values unchanged.
            if (_data == null)
                return;
            crudeLTV = JSONHelper.Get(_data, NameShort, 0f);
            // A missing "gem" key is seeded from the current level: level 10 gives 20.
            gemsSpent = JSONHelper.Get(_data, "gem", Player.Current.level * 2);
            if (_data.ContainsKey("iaps"))
            {
                var iapsData = JSONHelper.Get<JsonArray>(_data, "iaps");
                if (iapsData != null)
                {
                    // The log is replaced, not merged, when a saved array is present.
                    PurchaseList.Clear();
                    foreach(JsonObject purchaseData in iapsData)
                        PurchaseList.Add(new PurchaseData(purchaseData));
                }
            }
        }

        /// <summary>
        /// Полная информация о покупке
        /// </summary>
        public class PurchaseData
        {
            public string receipt;
            public string transactionId;
            public string packageId;
            public string isoCurrencyCode;
            public float localizedPrice;
            public PurchaseStatus status;
 
            public PurchaseData(JsonObject data)
            {
                receipt = JSONHelper.Get(data, "r", string.Empty);
                transactionId = JSONHelper.Get(data, "id", string.Empty);
                packageId = JSONHelper.Get(data, "pack", string.Empty);
                isoCurrencyCode = JSONHelper.Get(data, "iso", "USD");
                localizedPrice = JSONHelper.Get(data, "price", 0f);
                // A missing status reads as 0, which is Pending, so such an entry is retried if it
                // still has a receipt.
                status = (PurchaseStatus)JSONHelper.Get(data, "st", 0);
            }
 
            public PurchaseData(string _receipt, string _transactionId, string _packageSKU, string _currency, float _price)
            {
                receipt = _receipt;
                transactionId = _transactionId;
                isoCurrencyCode = _currency;
                localizedPrice = _price;
                status = PurchaseStatus.Pending;
                // The store SKU is mapped to the bundle's tag. An unknown SKU is stored as is, so
                // `packageId` may hold either form.
                var item = BankBundles.getBySKU(_packageSKU);
                //При удалении приложения, хранилище может быть не инициализированно и для получения тэга получится junk
                if (item != null)
                    packageId = item._tag;
                else
                    packageId = _packageSKU;
            }

            public JsonObject Serialize()
            {
                var result = new JsonObject();
                // A cleared receipt is left out, so validated entries are saved without it and
                // load back with an empty one.
                if (!string.IsNullOrEmpty(receipt))
                    result.Add("r", receipt);
                result.Add("id", transactionId);
                result.Add("pack", packageId);
                result.Add("iso", isoCurrencyCode);
                result.Add("price", localizedPrice);
                result.Add("st", (int)status);
                return result;
            }
        }

    }
}

// Stand-in for the Soomla store (Soomla, Soomla.Store): no billing service is reached. The store
// answers unpaid: a market purchase is cancelled and a restore finds nothing, unless the caller
// has marked the product paid (PayFor); then the purchase completes and the store raises its
// events as a real store would. Balances are kept in memory.
using System;
using System.Collections.Generic;

namespace Soomla
{
    public abstract class SoomlaEntity<T>
    {
        public string Name;
        public string Description;
        protected string _id;

        protected SoomlaEntity(string name, string description, string id)
        {
            Name = name;
            Description = description;
            _id = id;
        }

        public string ID { get { return _id; } }
    }
}

namespace Soomla.Store
{
    public abstract class VirtualItem : SoomlaEntity<VirtualItem>
    {
        protected VirtualItem(string name, string description, string itemId) : base(name, description, itemId)
        {
        }

        public string ItemId
        {
            get { return _id; }
            set { _id = value; }
        }
    }

    public abstract class PurchaseType
    {
    }

    public class MarketItem
    {
        public string ProductId;
        public double Price;
        public string MarketPriceAndCurrency;

        public MarketItem(string productId, double price)
        {
            ProductId = productId;
            Price = price;
            // The price text is always made in dollars here; in Soomla it comes from the market's
            // own price details.
            MarketPriceAndCurrency = "$" + price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public MarketItem MarketItem;

        public PurchaseWithMarket(MarketItem marketItem)
        {
            MarketItem = marketItem;
        }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
        }
    }

    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class LifetimeVG : VirtualGood
    {
        public LifetimeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class EquippableVG : LifetimeVG
    {
        public EquippableVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class UpgradeVG : LifetimeVG
    {
        public UpgradeVG(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId)
        {
        }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public VirtualCurrencyPack(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class VirtualCategory
    {
    }

    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public class StoreEvents : UnityEngine.MonoBehaviour
    {
        public delegate void Action();

        public static Action OnBillingSupported, OnBillingNotSupported, OnIabServiceStarted, OnIabServiceStopped, OnRestoreTransactionsStarted, OnSoomlaStoreInitialized;
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
        public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
        public static Action<EquippableVG> OnGoodEquipped, OnGoodUnEquipped;
        public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade;
        public static Action<PurchasableVirtualItem, string> OnItemPurchased;
        public static Action<PurchasableVirtualItem> OnItemPurchaseStarted, OnMarketPurchaseCancelled, OnMarketPurchaseStarted, OnMarketRefund;
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static Action<bool> OnRestoreTransactionsFinished;
        public static Action<int> OnUnexpectedStoreError;
    }

    public static class StoreInfo
    {
        internal static readonly Dictionary<string, PurchasableVirtualItem> byProductId = new Dictionary<string, PurchasableVirtualItem>();

        public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId)
        {
            PurchasableVirtualItem item;
            if (!byProductId.TryGetValue(productId, out item))
                throw new KeyNotFoundException("No item with product id " + productId);
            return item;
        }
    }

    public static class StoreInventory
    {
        internal static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

        public static int GetItemBalance(string itemId)
        {
            int balance;
            return balances.TryGetValue(itemId, out balance) ? balance : 0;
        }
    }

    public static class SoomlaStore
    {
        static readonly HashSet<string> paid = new HashSet<string>();

        /// <summary>For a test: the next purchase of the product is paid.</summary>
        public static void PayFor(string productId)
        {
            paid.Add(productId);
        }

        /// <summary>For a test: forgets the items, balances, payments and event listeners.</summary>
        public static void Reset()
        {
            paid.Clear();
            foreach (var field in typeof(StoreEvents).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                field.SetValue(null, null);
            StoreInfo.byProductId.Clear();
            StoreInventory.balances.Clear();
        }

        public static bool Initialize(IStoreAssets storeAssets)
        {
            // Only goods and currency packs are registered; currencies, categories and the version
            // are not read.
            foreach (VirtualGood good in storeAssets.GetGoods())
                Register(good);
            foreach (VirtualCurrencyPack pack in storeAssets.GetCurrencyPacks())
                Register(pack);
            StoreEvents.OnSoomlaStoreInitialized?.Invoke();
            return true;
        }

        static void Register(PurchasableVirtualItem item)
        {
            var market = item.PurchaseType as PurchaseWithMarket;
            StoreInfo.byProductId[market != null ? market.MarketItem.ProductId : item.ItemId] = item;
        }

        public static void StartIabServiceInBg()
        {
            StoreEvents.OnIabServiceStarted?.Invoke();
            // Billing is always reported as supported.
            StoreEvents.OnBillingSupported?.Invoke();
        }

        public static void BuyMarketItem(string productId, string payload)
        {
            PurchasableVirtualItem item = StoreInfo.GetPurchasableItemWithProductId(productId);
            StoreEvents.OnMarketPurchaseStarted?.Invoke(item);
            if (!paid.Remove(productId))
            {
                StoreEvents.OnMarketPurchaseCancelled?.Invoke(item);
                return;
            }
            // Every paid purchase adds one to the bought item's own balance, and no
            // balance-changed event is raised. Soomla instead gives a currency pack's amount to
            // its currency.
            StoreInventory.balances[item.ItemId] = StoreInventory.GetItemBalance(item.ItemId) + 1;
            StoreEvents.OnMarketPurchase?.Invoke(item, payload, new Dictionary<string, string>());
            StoreEvents.OnItemPurchased?.Invoke(item, payload);
        }

        /// <summary>Raises a market purchase for each item owned.</summary>
        public static void RestoreTransactions()
        {
            StoreEvents.OnRestoreTransactionsStarted?.Invoke();
            foreach (PurchasableVirtualItem item in StoreInfo.byProductId.Values)
                if (StoreInventory.GetItemBalance(item.ItemId) > 0)
                    StoreEvents.OnMarketPurchase?.Invoke(item, string.Empty, new Dictionary<string, string>());
            StoreEvents.OnRestoreTransactionsFinished?.Invoke(true);
        }
    }
}

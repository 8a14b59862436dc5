/*
 * Bridges the in-app store library to the game as one controller that persists across scenes.
 * Awake collects every product id from storeItems and loads saved bought flags into the static
 * ItemsBought map. Start then creates the single event handler, initializes the store and runs a
 * restore. The nested handler only records store events as flags and a list of purchased items.
 * Update polls those flags each frame, verifies one new purchase per frame and fires the success
 * or failure callbacks. CommonBuyNextItem and CommonBuy start a purchase, and SerializePurchases
 * and DeserializePurchases copy the bought flags to and from a byte buffer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Soomla;
using Soomla.Store;
using Assets.Scripts.System.Security;

public class JESniperStoreController : MonoBehaviour {
	/// <summary>
	/// Subscribes to the store's static events in its constructor and turns each into a flag or a
	/// list entry; nothing here acts on the game, so the controller's Update must read these
	/// fields.
	/// </summary>
	public class ExampleEventHandler {
		/// <summary>
		/// Index into purchasedItems of the next purchase Update has not yet verified; Update
		/// advances it by one per frame.
		/// </summary>
		public int lastCheckedItem = 0;
		/// <summary>
		/// startedBuying with failed makes Update report a failure and clear both; startedBuying
		/// with success makes Update clear openBuy.
		/// </summary>
		public bool startedBuying = false;
		public bool success = false;
		public bool failed = false;
		/// <summary>
		/// Set when a restore finishes: true if a purchase was already seen, otherwise the result
		/// the store reports.
		/// </summary>
		public bool transationsRestored = false;
		
		/// <summary>
		/// No code here sets it back to false, so once true Update fires anyPurchaseMade every
		/// frame.
		/// </summary>
		public bool gameBought = false;
		public bool itemBought = false;
		
		public bool storeInitalized = false;
		public bool storeOpen = false;
		
		/// <summary>
		/// Only ever appended to; Update walks it with lastCheckedItem so each entry is verified
		/// once.
		/// </summary>
		public List<PurchasableVirtualItem> purchasedItems = new List<PurchasableVirtualItem>();
		
		/// <summary>
		/// One flag per event, set when that event fires and never reset; Update only shows them on
		/// the debug label.
		/// </summary>
		public bool OnMarketPurchase = false;
		public bool OnMarketRefund = false;
		public bool OnItemPurchased = false;
		public bool OnGoodEquipped = false;
		public bool OnGoodUnEquipped = false;
		public bool OnGoodUpgrade = false;
		public bool OnBillingSupported = false;
		public bool OnBillingNotSupported = false;
		public bool OnMarketPurchaseStarted = false;
		public bool OnItemPurchaseStarted = false;
		public bool OnClosingStore = false;
		public bool OnOpeningStore = false;
		public bool OnUnexpectedErrorInStore = false;
		public bool OnCurrencyBalanceChanged = false;
		public bool OnGoodBalanceChanged = false;
		public bool OnMarketPurchaseCancelled = false;
		public bool OnRestoreTransactionsStarted = false;
		public bool OnRestoreTransactions = false;
		public bool OnStoreControllerInitialized = false;
        
        /// <summary>
        /// A second handler would receive every event again, so Start builds one only while the
        /// static handler is null.
        /// </summary>
        public ExampleEventHandler() {
            StoreEvents.OnMarketPurchase += onMarketPurchase;
            StoreEvents.OnMarketRefund += onMarketRefund;
            StoreEvents.OnItemPurchased += onItemPurchased;
            StoreEvents.OnGoodEquipped += onGoodEquipped;
            StoreEvents.OnGoodUnEquipped += onGoodUnequipped;
            StoreEvents.OnGoodUpgrade += onGoodUpgrade;
            StoreEvents.OnBillingSupported += onBillingSupported;
            StoreEvents.OnBillingNotSupported += onBillingNotSupported;
            StoreEvents.OnMarketPurchaseStarted += onMarketPurchaseStarted;
            StoreEvents.OnItemPurchaseStarted += onItemPurchaseStarted;
            StoreEvents.OnUnexpectedStoreError += onUnexpectedErrorInStore;
            StoreEvents.OnCurrencyBalanceChanged += onCurrencyBalanceChanged;
            StoreEvents.OnGoodBalanceChanged += onGoodBalanceChanged;
            StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
            
            StoreEvents.OnRestoreTransactionsStarted += onRestoreTransactionsStarted;
            StoreEvents.OnRestoreTransactionsFinished += onRestoreTransactions;
            StoreEvents.OnSoomlaStoreInitialized += onStoreControllerInitialized;
            
            StoreEvents.OnIabServiceStarted += onIabServiceStarted;
            StoreEvents.OnIabServiceStopped += onIabServiceStopped;
        }
        
        /// <summary>
        /// RestoreClick also calls this directly, passing a null dictionary. An item is queued for
        /// verification only when ItemsBought maps its id to false, so a repeat event for a bought
        /// id queues nothing. success and gameBought are set even when pvi is null.
        /// </summary>
        public void onMarketPurchase(PurchasableVirtualItem pvi, string extra, Dictionary<string, string> dict) {
            Debug.Log("Soomla: onMarketPurchase " + extra);
            OnMarketPurchase = true;
            if (pvi != null && pvi.ItemId != null && ItemsBought != null) {
	            Debug.Log("Soomla: onMarketPurchase " + pvi.ID);
	            if(!ItemsBought[pvi.ItemId]) {
	            	itemBought = true;
	            	purchasedItems.Add(pvi);
	            	// Remove then Add overwrites the value; Add alone would throw on the existing
	            	// key.
	            	ItemsBought.Remove(pvi.ItemId);
	                ItemsBought.Add(pvi.ItemId, true);
	            }
	        }
	        success = true;
	        gameBought = true;
        }
        
        /// <summary>
        /// A refund counts as a failure, so if a purchase was started Update reports it through the
        /// failure callback.
        /// </summary>
        public void onMarketRefund(PurchasableVirtualItem pvi) {
            Debug.Log("Soomla: onMarketRefund ");
            if (pvi != null) {
	            Debug.Log("Soomla: onMarketRefund " + pvi.ID);
	        }
            failed = true;

            OnMarketRefund = true;
        }
        
        /// <summary>
        /// Sets gameBought but queues nothing for verification; only onMarketPurchase adds to
        /// purchasedItems.
        /// </summary>
        public void onItemPurchased(PurchasableVirtualItem pvi, string extra) {
            if (pvi != null) {
	            Debug.Log("Soomla: onItemPurchased" + pvi.ID);
	        }
            OnItemPurchased = true;
	        gameBought = true;
        }
        
        public void onGoodEquipped(EquippableVG good) {

            OnGoodEquipped = true;
        }
        
        public void onGoodUnequipped(EquippableVG good) {

            OnGoodUnEquipped = true;
        }
        
        public void onGoodUpgrade(VirtualGood good, UpgradeVG currentUpgrade) {

            OnGoodUpgrade = true;
        }
        
        public void onBillingSupported() {

            OnBillingSupported = true;
        }
        
        public void onBillingNotSupported() {

            OnBillingNotSupported = true;
            failed = true;
        }
        
        /// <summary>
        /// Either start event sets startedBuying, so a later failed flag is reported by Update.
        /// </summary>
        public void onMarketPurchaseStarted(PurchasableVirtualItem pvi) {

            OnMarketPurchaseStarted = true;
            startedBuying = true;
        }
        
        public void onItemPurchaseStarted(PurchasableVirtualItem pvi) {

            OnItemPurchaseStarted = true;
            startedBuying = true;
        }
        
        /// <summary>
        /// Cancelling counts as failure in Update's startedBuying and failed check.
        /// </summary>
        public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi) {

            OnMarketPurchaseCancelled = true;
            failed = true;
        }
        
        public void onClosingStore() {

            OnClosingStore = true;
            storeOpen = false;
        }
        
        public void onUnexpectedErrorInStore(int message) {

            OnUnexpectedErrorInStore = true;
            failed = true;
        }
        
        public void onOpeningStore() {

            OnOpeningStore = true;
            storeOpen = true;
        }
        
        public void onCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded) {

            OnCurrencyBalanceChanged = true;
        }
        
        public void onGoodBalanceChanged(VirtualGood good, int balance, int amountAdded) {

            OnGoodBalanceChanged = true;
        }
        
        public void onRestoreTransactionsStarted() {
            Debug.Log("Soomla: onRestoreTransactionsStarted");

            OnRestoreTransactionsStarted = true;
        }
        
        /// <summary>
        /// If gameBought is already true, the restore counts as successful whatever the store
        /// reports. Clearing startedTransactions ends the restore begun by RestoreClick.
        /// </summary>
        public void onRestoreTransactions(bool success) {
        	Debug.Log("Soomla: onRestoreTransactions" + success);
            OnRestoreTransactions = true;
            if (gameBought) {
	            transationsRestored = true;
	        } else {
	            transationsRestored = success;
	        }
            JESniperStoreController.startedTransactions = false;
        }
        
        public void onStoreControllerInitialized() {

            storeInitalized = true;
            OnStoreControllerInitialized = true;
        }
        
        public void onIabServiceStarted() {
        }
        
        public void onIabServiceStopped() {
        }
    }
    
    /// <summary>
    /// Shared by every controller instance and created once in Start; Update, CommonBuy and
    /// RestoreClick dereference it.
    /// </summary>
    static ExampleEventHandler handler;
	
    /// <summary>
    /// The surviving instance: the first one to Awake sets it, and later instances destroy
    /// themselves.
    /// </summary>
    public static JESniperStoreController Current = null;
    
    public static bool initalized = false;
    
    private bool finishedLoading = false;
    public static bool gameIsUnlocked = false;
    
    /// <summary>
    /// Counts Start calls; only the debug label shows it.
    /// </summary>
    static int nbrInstances = 0;

    static bool openBuy;
    static float buyAgainTimer = 0;

    public OnTriggerInteraction anyPurchaseMade;
    public UILabel debugLabel;
    private bool restoreFailed = false;

    /// <summary>
    /// Every product id from all storeItems in list order, built in Awake; this order is the layout
    /// of the serialized bought flags.
    /// </summary>
    public static string[] arrayOfAllPurchases;

    /// <summary>
    /// Maps product id to bought flag; GetBuyItemId skips ids that are missing from the map.
    /// </summary>
    public static Dictionary<string, bool> ItemsBought = new Dictionary<string, bool>();
    /// <summary>
    /// Prefix joined to each product id to form its persisted bool key in JEDataAccess.
    /// </summary>
    static readonly string identifier = "prurrr";

    /// <summary>
    /// The Current callbacks take precedence over the Fallback ones; CommonBuyNextItem replaces the
    /// Current pair on every buy.
    /// </summary>
    public Action<JESniperStore.AllPurchases> onFallbackItemPurchased;
    public Action onFallbackItemPurchaseFailed;
    public Action<JESniperStore.AllPurchases> onCurrentItemPurchased;
    public Action onCurrentItemPurchaseFailed;
    
    /// <summary>
    /// Returns the first store item whose purchaseType matches, or null before Awake has set
    /// Current.
    /// </summary>
    public static JEStoreItem GetItem(JESniperStore.AllPurchases purchase) {
    	if (Current == null || Current.storeItems == null) {
            return null;
        }
        foreach (JEStoreItem item in Current.storeItems) {
        	if (item.purchaseType == purchase) {
                return item;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Prices the first not-yet-bought id of the matching item; returns empty when no item matches,
    /// all its ids are bought, or the lookup fails.
    /// </summary>
    public static string GetLocalizedPrice(JESniperStore.AllPurchases purchase) {
    	if (Current == null || Current.storeItems == null) {
            return string.Empty;
        }
        foreach (JEStoreItem item in Current.storeItems) {
        	if (item.purchaseType == purchase) {
                return LocalizedPrice(item.GetIds());
            }
        }
        return string.Empty;
    }
    
    public List<JEStoreItem> storeItems = new List<JEStoreItem>();
    private static string LocalizedPrice(string productId) {
	    if (Current == null) {
            return string.Empty;
        }
	    try {
            // Any exception, including the cast failing for an item not bought through the market,
            // is logged and yields an empty string.
            var pvi = StoreInfo.GetPurchasableItemWithProductId(productId);
            if(pvi != null) {
           		var productid = ((PurchaseWithMarket)pvi.PurchaseType).MarketItem;
           		
                return productid.MarketPriceAndCurrency;
			}
		} catch(Exception e) {
	        Debug.Log("Soomla: exception " +e.Message);
        }
        return string.Empty;
    }
    
    private static string LocalizedPrice(string[] arrayOfProducts) {
	    if (Current == null) {
            return string.Empty;
        }
	    string productId = GetBuyItemId(arrayOfProducts);
		return LocalizedPrice(productId);
    }
    /// <summary>
    /// Loads saved state only for ids not yet in ItemsBought, so repeating a call for the same ids
    /// counts nothing. Each id saved as bought gets its store item re-confirmed, and the return
    /// value counts those ids: ids {a, b} with only b saved gives 1.
    /// </summary>
    public int RegisterBuyItems(string[] items) {
        int bought = 0;
        for (int i = 0; i < items.Length; i++) {
            bool temp;
            if (!ItemsBought.TryGetValue(items[i], out temp)) {
                bool state = JEDataAccess.GetBool(identifier + items[i], false);
                if (state) {
                    Debug.Log("Soomla: JEStore already bought " + items[i]);
                    bought++;
                    JESniperStore.AllPurchases purchase = JESniperStore.AllPurchases.Fallback;
                    // There is no break, so when several store items contain the id the last match
                    // wins; with no match it stays Fallback.
                    foreach (JEStoreItem item in storeItems) {
                        if (item.ContainsItem(items[i])) {
                            purchase = item.purchaseType;
                        }
                    }
                    JEStoreItem jei = GetItem(purchase);
                    if (jei != null) {
                        jei.ReConfirmPurchaseCompleted();
                    }
                }
                ItemsBought.Add(items[i], state);
            }
        }
        return bought;
    }
    
    /// <summary>
    /// Writes the id count and then one bool per id in arrayOfAllPurchases order, treating ids
    /// absent from ItemsBought as not bought. Returns the position after the last write so callers
    /// can chain writers, and needs Awake to have built the array.
    /// </summary>
    public static int SerializePurchases(byte[] data, int startPos) {
        startPos = JEDataSerialization.Serialize(data, startPos, arrayOfAllPurchases.Length);
        for (int i = 0; i < arrayOfAllPurchases.Length; i++) {
            bool boughtValue = false;
            if (!ItemsBought.TryGetValue(arrayOfAllPurchases[i], out boughtValue))
            {
                boughtValue = false;
            }
            startPos = JEDataSerialization.Serialize(data, startPos, boughtValue);
        }
        return startPos;
    }
    /// <summary>
    /// First resets every known id to not bought, both in memory and in saved data, then applies
    /// the stored flags by position. The buffer must therefore come from SerializePurchases with
    /// the same id order.
    /// </summary>
    public static int DeserializePurchases(byte[] data, int startPos) {
        try {
            foreach (var item in arrayOfAllPurchases) {
                JEDataAccess.SetBool(identifier + item, false);
                ItemsBought.Remove(item);
                ItemsBought.Add(item, false);
            }
        } catch (Exception) {

        }
        // Only true flags are applied, since the reset already set the rest to false; with ids {x,
        // y} and a buffer of 2, false, true, x stays false and y becomes true.
        int size = JEDataSerialization.DeserializeInt(data, ref startPos);
        for (int i = 0; i < size; i++) {
            bool value = JEDataSerialization.DeserializeBool(data, ref startPos);
            if (value) {
                JEDataAccess.SetBool(identifier + arrayOfAllPurchases[i], value);
                ItemsBought.Remove(arrayOfAllPurchases[i]);
                ItemsBought.Add(arrayOfAllPurchases[i], value);
            }
        }

        // A store restore then marks as bought again any purchases the store still reports, on top
        // of the loaded flags; it runs only after Start has created the handler.
        try {
            if (handler != null) {
                SoomlaStore.RestoreTransactions();
            }
        } catch(Exception) {}
        
        return startPos;
    }
    /// <summary>
    /// A second instance triggers a restore on the existing controller and destroys itself, so
    /// scene loads keep exactly one controller.
    /// </summary>
    void Awake() {
        if (Current != null) {
            try {
                if (handler != null) {
                	Current.RestoreClick(null, true);
                }
            } catch(Exception) {}
            
            Destroy(this.gameObject);
            return;
        }
	    Debug.Log("Soomla: JEStore started " );
        // Detaching is needed because DontDestroyOnLoad only applies to root objects.
        transform.parent = null;
        DontDestroyOnLoad(transform.gameObject);
        
        // Current is set first so RegisterBuyItems can find the items to re-confirm.
        Current = this;
        var data = new List<string>();
        // STORE HANDLED
        foreach (JEStoreItem item in storeItems) {
            data.AddRange(item.GetIds());

            RegisterBuyItems(item.GetIds());
        }
        
        arrayOfAllPurchases = data.ToArray();
    }
    
    /// <summary>
    /// Rebuilds ItemsBought from saved data alone; clearing first is required because
    /// RegisterBuyItems skips ids already present.
    /// </summary>
    public void ReEvaluatePurchases() {
        Debug.Log("JEStore : Reevalutaing purchases");
        ItemsBought.Clear();
        
        foreach (JEStoreItem item in storeItems) {
            RegisterBuyItems(item.GetIds());
        }
    }
    
    private static bool hasBeenOpened = false;
    private static bool startedTransactions = false;
    /// <summary>
    /// Time of the last accepted buy, in realtimeSinceStartup seconds; CommonBuy uses it to drop
    /// repeat buys.
    /// </summary>
    private static float lastPurchase = 0f;
    /// <summary>
    /// Only the first controller to start builds the handler, initializes the store, starts the
    /// billing service and restores. Failures are appended to info for the debug label and do not
    /// stop startup.
    /// </summary>
    void Start() {
        if (handler == null) {
            handler = new ExampleEventHandler(); // Listen to events
            try {
                SoomlaStore.Initialize(new JESniperStore());
	        } catch(Exception exception) {
				info += "Init Failed:" + exception.Message.ToString();
				Debug.LogWarning(info);
	        }
	        try {
	        	SoomlaStore.StartIabServiceInBg();
	        } catch(Exception exception) {
				info += "StartIabServiceInBg:" + exception.Message.ToString();
				Debug.LogWarning(exception.Message.ToString());
	        }
            RestoreClick(null, true);
        }
        nbrInstances++;
    }

    /// <summary>
    /// Returns the first id that ItemsBought knows and marks as not bought, or empty when every id
    /// is bought or unknown. For {a, b, c} with a bought and b not, the result is b; CommonBuy
    /// treats an empty result as an immediate failure.
    /// </summary>
    public static string GetBuyItemId(string[] items) {
        string result = string.Empty;
        for (int i = 0; i < items.Length; i++) {
            bool temp;
            if (ItemsBought.TryGetValue(items[i], out temp) && !temp) 
            {
                result = items[i];
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Replays onMarketPurchase for each id the local inventory holds a positive balance of, which
    /// queues unseen purchases for verification in Update. Any exception along the way sets
    /// restoreFailed.
    /// </summary>
    public void RestoreClick(ButtonClicked sender, bool Clicked) {
        Debug.Log("JEStore : try to restore transactions");
        try {
	        startedTransactions = true;
	        Debug.Log("JEStore : started restore transactions");
	        foreach (var pvi in arrayOfAllPurchases) {
	        	if (StoreInventory.GetItemBalance(pvi) > 0) {
		            PurchasableVirtualItem transaction = StoreInfo.GetPurchasableItemWithProductId(pvi);
		            handler.onMarketPurchase(transaction, string.Empty, null);
		        }
	        	
	        }
	        restoreFailed = false;
        } catch(Exception) {
        	restoreFailed = true;
        }
    }
    
    /// <summary>
    /// Checks only the last id: an item is out of stock once its last id is bought, since
    /// GetBuyItemId hands out ids in order. That id must already be in ItemsBought.
    /// </summary>
    public void OutOfStockTrigger(string[] items, OnTriggerInteraction trigger) {
        if (ItemsBought[items[items.Length- 1]]) {
            OnTriggerExtensions.Trigger(trigger);
        }
    }
    public static bool OutOfStock(string[] items) {
        if (ItemsBought[items[items.Length - 1]]) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Collects startup error messages for the debug label.
    /// </summary>
    string info = string.Empty;
    
	// Update is called once per frame
	void Update () {
	    // Each frame this forces the label's parent active and shows startup errors,
	    // restoreFailed, the start count and every event flag.
	    if (debugLabel != null) {
    	    debugLabel.transform.parent.gameObject.SetActive(true);
            debugLabel.text = 
				info + "\n" +
    	        restoreFailed.ToString() +
    	        nbrInstances + 
    	        "  OnMarketPurchase " + handler.OnMarketPurchase.ToString() + "\n" +
    	        " OnMarketRefund " + handler.OnMarketRefund.ToString() + "\n" +
    	        " OnItemPurchased " + handler.OnItemPurchased.ToString() + "\n" +
    	        " OnGoodEquipped " + handler.OnGoodEquipped.ToString() + "\n" +
    	        " OnGoodUnEquipped " + handler.OnGoodUnEquipped.ToString() + "\n" +
    	        " OnGoodUnEquipped " + handler.OnGoodUnEquipped.ToString() + "\n" +
    	        " OnGoodUpgrade " + handler.OnGoodUpgrade.ToString() + "\n" +
    	        " OnBillingSupported " + handler.OnBillingSupported.ToString() + "\n" +
    	        " OnBillingNotSupported " + handler.OnBillingNotSupported.ToString() + "\n" +
    	        " OnMarketPurchaseStarted " + handler.OnMarketPurchaseStarted.ToString() + "\n" +
    	        " OnItemPurchaseStarted " + handler.OnItemPurchaseStarted.ToString() + "\n" +
    	        " OnClosingStore " + handler.OnClosingStore.ToString() + "\n" +
    	        " OnOpeningStore " + handler.OnOpeningStore.ToString() + "\n" +
    	        " OnUnexpectedErrorInStore " + handler.OnUnexpectedErrorInStore.ToString() + "\n" +
    	        " OnCurrencyBalanceChanged " + handler.OnCurrencyBalanceChanged.ToString() + "\n" +
    	        " OnGoodBalanceChanged " + handler.OnGoodBalanceChanged.ToString() + "\n" +
    	        " OnMarketPurchaseCancelled " + handler.OnMarketPurchaseCancelled.ToString() + "\n" +
    	        " OnRestoreTransactionsStarted " + handler.OnRestoreTransactionsStarted.ToString() + "\n" +
    	        " OnRestoreTransactions " + handler.OnRestoreTransactions.ToString() + "\n" +
    	        " OnStoreControllerInitialized " + handler.OnStoreControllerInitialized.ToString();
	    }
	    
	    // Verifies at most one queued purchase per frame; lastCheckedItem moves forward before the
	    // call, so a verification that throws is not retried.
	    if(handler.purchasedItems.Count > handler.lastCheckedItem) {
	    	PurchasableVirtualItem verifyPurchase = handler.purchasedItems[handler.lastCheckedItem];
	    	handler.lastCheckedItem++;
	    	VerifyPurchase(arrayOfAllPurchases, verifyPurchase);
	    }
	    
	    if (handler.startedBuying && handler.success) {
    	    openBuy = false;
	    }
	    
	    if(handler.gameBought) {
	        OnTriggerExtensions.Trigger(anyPurchaseMade);
	    }

	    // Both flags are cleared before the callback so that one failure is reported only once;
	    // the per-buy Current callback takes precedence over the Fallback one.
	    if (handler.startedBuying && handler.failed) {
            handler.startedBuying = false;
            handler.failed = false;
	    
            if (onCurrentItemPurchaseFailed != null) {
                onCurrentItemPurchaseFailed();
            }
            else if (onFallbackItemPurchaseFailed != null) {
                onFallbackItemPurchaseFailed();
            } else {
                Debug.LogError("JEStore : Purchase action not connected! Purchase failed");
            }
        }

	    if (handler.transationsRestored && !finishedLoading) {
		    finishedLoading = true;
	    }
	}
	
	/// <summary>
	/// For the id in items that matches the purchased ItemId, this completes the owning store item
	/// and marks the id bought in memory and in saved data. It then reports to the Current or
	/// Fallback callback and saves.
	/// </summary>
	public void VerifyPurchase(string[] items, PurchasableVirtualItem pvi) {
    	for (int i = 0; i < items.Length; i++) {
		    if(pvi.ItemId == items[i]) {
		        Debug.Log("JEStore : Verify Purchase " + items[i]);
		        JESniperStore.AllPurchases purchase = JESniperStore.AllPurchases.Fallback;
		        foreach (JEStoreItem item in storeItems) {
		            if (item.ContainsItem(pvi.ItemId)) {
		                purchase = item.purchaseType;
		            }
		        }
		        JEStoreItem jei = GetItem(purchase);
		    	if (jei == null) {
                    Debug.LogError("JEStore : No item found to complete purchase");
	            } else {
		    	    jei.PurchaseCompleted();
	            }
                
                // Remove then Add overwrites the flag whether or not the id was present.
                ItemsBought.Remove(items[i]);
                JEDataAccess.SetBool(identifier + items[i], true);
                ItemsBought.Add(items[i], true);
                if (onCurrentItemPurchased != null) {
                    onCurrentItemPurchased(purchase);
                }
                else if (onFallbackItemPurchased != null) {
                    onFallbackItemPurchased(purchase);
                } else if (jei != null) {
                    Debug.Log("JEStore : Completing purchase with default connection On: " + pvi.Name);
                } else {
                    Debug.LogError("JEStore : Purchase action not connected! On: " + pvi.Name);
                }
                JEDataAccess.Save(); 
	    	}
		}
    }

    /// <summary>
    /// Installs the given callbacks as the Current pair, where they stay for later outcomes until
    /// the next call, then buys the next unbought id of the matching item. Returns true whenever a
    /// matching item exists, even if every id is bought and CommonBuy reports failure at once.
    /// </summary>
    public static bool CommonBuyNextItem(JESniperStore.AllPurchases purchase, Action<JESniperStore.AllPurchases> onItemPurchased, Action onItemPurchaseFailed) {
	    if (Current == null || Current.storeItems == null) {
            return false;
        }
	    Current.onCurrentItemPurchased = onItemPurchased;
	    Current.onCurrentItemPurchaseFailed = onItemPurchaseFailed;

	    foreach (JEStoreItem item in Current.storeItems) {
            if (item.purchaseType == purchase) {
                CommonBuy(GetBuyItemId(item.GetIds()));
                return true;
            }
	    }
	    return false;
    }
    
    public static void StoreOpening() {
    }

    /// <summary>
    /// An empty id sets startedBuying and failed, so the next Update reports failure through the
    /// callbacks without contacting the store.
    /// </summary>
    public static void CommonBuy(string buyId) {
        if (buyId == string.Empty) {
            openBuy = false;
            handler.startedBuying = true;
            handler.failed = true;
            return;
        } 
        // Buys within 0.5 seconds of the last accepted one are dropped. Realtime is used, so
        // timeScale does not affect the check: a buy at 10.0 s makes one at 10.3 s return here,
        // while one at 10.6 s goes through.
        if (lastPurchase+0.5f > Time.realtimeSinceStartup) {
	        return;
	    }
        lastPurchase = Time.realtimeSinceStartup;
        try {

            hasBeenOpened = true;
            openBuy = true;
            buyAgainTimer = 0.8f;

            // Clearing failed keeps an old failure from being reported for this buy; the store's
            // start event sets startedBuying later.
            handler.failed = false;
            Debug.Log("Trying to buy: " + buyId);
            SoomlaStore.BuyMarketItem(buyId, string.Empty);
	    } catch(Exception exception) {
	        Debug.LogWarning("Soomla:" + exception.Message.ToString());
            handler.failed = true;
            handler.startedBuying = true;
            openBuy = false;
	    }
    }
    public static void StoreClosing() {
    }
}

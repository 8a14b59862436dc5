/*
 * Shows one store item's title, description, rewards, icon and local price, and starts its
 * purchase. A panel set to Fallback registers its handlers on the store controller, and other
 * panels forward completed purchases of a different type to that handler. OnEnable refreshes the
 * labels and, if buyOnEnable is set, starts a purchase at once.
 */
using Assets.Scripts;
using Assets.Scripts.System.Security;

using UnityEngine;

public class JEStoreItemInfoGUI : MonoBehaviour
{
    public OnTriggerInteraction onBought;
    public OnTriggerInteraction outOfStock;
    public JESniperStore.AllPurchases purchaseType = JESniperStore.AllPurchases.GoldPackSmall;
    public bool buyOnEnable = false;
    public ButtonClicked onBuy;

    public JEConfirmDialog onPurchaseCompleted;
    public JEConfirmDialog onPurchaseFailed;

    public OnTriggerInteraction onFailedBuy;

    public UILabel[] title;
    public UILabel[] description;
    public UILabel[] coins;
    public UILabel[] stars;
    public UISprite icon;

    public UILabel[] localizedPrice;

    void Awake()
    {
        if (purchaseType == JESniperStore.AllPurchases.Fallback)
        {
            // These handlers are replaced, not added, so only the last Fallback panel to wake
            // receives forwarded purchases.
            JESniperStoreController.Current.onFallbackItemPurchased = OnPurchaseCompleted;
            JESniperStoreController.Current.onFallbackItemPurchaseFailed = OnPurchaseFailed;
        }
    }

    void SetData(JESniperStore.AllPurchases purchase)
    {
        JEStoreItem storeItem = JESniperStoreController.GetItem(purchase);
        // The out-of-stock trigger fires, but the labels below are still filled.
        if (storeItem.OutOfStock())
        {
            OnTriggerExtensions.Trigger(outOfStock);
        }

        title.SafeSetUILabels(storeItem.title.GetText());
        description.SafeSetUILabels(storeItem.description.GetText());
        coins.SafeSetUILabels(storeItem.coinsAwarded.ToString());
        stars.SafeSetUILabels(storeItem.starsAwarded.ToString());
        icon.SafeSetSprite(storeItem.icon);

        string loadedPrice = JESniperStoreController.GetLocalizedPrice(purchase);
        localizedPrice.SafeSetUILabels(loadedPrice);


    }

    // Use this for initialization
    void Start () 
    {
        if (onBuy != null)
            onBuy.OnFullButtonClick += BuyAction;    
    }

    void OnEnable()
    {
        SetData(purchaseType);
        if (buyOnEnable)
            BuyAction(null, true);
    }

    void BuyAction(ButtonClicked sender, bool Clicked)
    {
        JESniperStoreController.CommonBuyNextItem(purchaseType, OnPurchaseCompleted, OnPurchaseFailed);
    }


    public void OnPurchaseCompleted(JESniperStore.AllPurchases purchaseType)
    {
        // The parameter shadows the field: a non-fallback panel passes a purchase of another type
        // to the fallback handler instead of showing it itself.
        if (this.purchaseType != JESniperStore.AllPurchases.Fallback && this.purchaseType != purchaseType)
        {
            JESniperStoreController.Current.onFallbackItemPurchased(purchaseType);
            return;
        }

        // Uses the completed type, so a fallback panel shows the item that was actually bought.
        SetData(purchaseType);
        OnTriggerExtensions.Trigger(onBought);
        if (onPurchaseCompleted != null)
            onPurchaseCompleted.gameObject.SetActive(true);
    }

    public void OnPurchaseFailed()
    {
        if (onPurchaseFailed != null)
            onPurchaseFailed.gameObject.SetActive(true);
        // Refreshes with this panel's own type, since no type is passed on failure.
        SetData(purchaseType);
        OnTriggerExtensions.Trigger(onFailedBuy);
    }
}

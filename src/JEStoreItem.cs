/*
 * Describes one purchasable store product as a Unity component, holding its display texts, rewards
 * and product IDs. GetGoods turns the product IDs into Soomla lifetime goods once and caches them
 * along with their IDs, which GetIds then returns. When a purchase completes, the coin and star
 * rewards are added to global statistics, the purchase interaction fires, data is saved, and an
 * optional prefab is shown under an active 2D UI root.
 */
using System.Collections.Generic;
using Assets.Scripts.System.Security;
using Soomla.Store;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class JEStoreItem : MonoBehaviour
{
    public JELocalizeString title;
    public JELocalizeString description;
    public UISprite icon;

    public OnTriggerInteraction onPurchase;
    public GameObject onPurchaseCompletedPrefab;

    [Header("No graphics")]
    public GameObject onReConfirmPurchaseCompletedPrefab;

    //store reward;
    public int coinsAwarded = 0;
    public int starsAwarded = 0;

    public bool debugPurchase;

    /// <summary>
    /// Filled lazily by GetGoods and reused afterwards; goodsIDs holds the same product IDs in the
    /// same order.
    /// </summary>
    private List<VirtualGood> goods;
    private List<VirtualCurrencyPack> currency;
    private string[] goodsIDs;
    private string[] currencysIDs;

    public JEOfferManager.CoinOffer[] offers;

    public bool isCurrency = true;
    public JESniperStore.AllPurchases purchaseType = JESniperStore.AllPurchases.GoldPackSmall;
	
    [Tooltip("Only the first item is used for IOS")]
    public List<string> productIDs = new List<string>();

    public string nameInternal = "Full Game";
    public string descriptionInternal = "Unlocks the full game.";

    public string[] GetIds()
    {
        // The returned array is only filled by GetGoods, so this call is what makes the result
        // non-null. The currency call does not change the result.
        if(goods == null)
            GetGoods();
        if(currency == null)
            GetCurrency();
        return goodsIDs;
    }

    public bool MultiItem
    {
        get
        {
            // Example: a single product ID with isCurrency false gives false. Two IDs, or any item
            // marked as currency, gives true.
            return productIDs.Count > 1 || isCurrency;
        }
    }

    public void ReConfirmPurchaseCompleted()
    {
        Debug.Log("JEStore : Reconfirmed Purchased Item " + purchaseType);
        if (onReConfirmPurchaseCompletedPrefab != null)
        {
            var e = Instantiate(onReConfirmPurchaseCompletedPrefab);
            e.SetActive(true);
        }
    }
    public void PurchaseCompleted()
    {
        Debug.Log("JEStore : Purchased Item " + purchaseType);
        if (coinsAwarded > 0)
        {
            GlobalStatistics.AllaMynt += coinsAwarded;
        }
        if (starsAwarded > 0)
        {
            GlobalStatistics.Stjarnor += starsAwarded;
        }
        onPurchase.Trigger();
        // Saving comes after the rewards are added, so the saved data includes them.
        JEDataAccess.Save();
        if (onPurchaseCompletedPrefab != null)
        {
            var e = Instantiate(onPurchaseCompletedPrefab);
            UIRoot root = null;
            // The first active root named exactly "UI Root (2D)" wins. If there is no match, the
            // prefab is shown without a parent.
            foreach (var r in UIRoot.list)
            {
                if (r.name == "UI Root (2D)" && r.gameObject.activeInHierarchy)
                {
                    root = r;
                    break;
                }
            }
            if (root != null)
            {
                e.transform.parent = root.transform;
                e.SetActive(true);
                // After the prefab is attached, the root's scale and position are reset to the
                // identity values.
                root.transform.localScale = Vector3.one;
                root.transform.localPosition = Vector3.zero;
            }
            else
            {
                e.SetActive(true);
            }
        }
    }

    public bool OutOfStock()
    {
        return JESniperStoreController.OutOfStock(productIDs.ToArray());
    }

    public bool ContainsItem(string productId)
    {
        // Uses exact, case-sensitive string equality. An empty list returns false.
        foreach (var id in productIDs)
        {
            if (productId == id)
            {
                return true;
            }
        }
        return false;
    }

    public VirtualCurrencyPack[] GetCurrency()
    {
        if (currency == null)
        {
            currency = new List<VirtualCurrencyPack>();
        }
        // Returns a new array copy on each call.
        return currency.ToArray();
    }
    
    public VirtualGood[] GetGoods()
    {
        if(goods == null)
        {
            // Built only once, so product IDs changed after the first call are not picked up. Each
            // ID becomes a lifetime good with the shared name and description, used as both item
            // and market ID at price 0.99. Duplicate IDs produce duplicate goods.
            goods = new List<VirtualGood>();
            var ids = new List<string>();
            foreach (var productId in productIDs)
            {
                goods.Add(new LifetimeVG(
                    nameInternal,
                    descriptionInternal,
                    productId,                       //asset id
                    new PurchaseWithMarket(          //purchase type
                        new MarketItem(productId,    //product id
                        0.99))
                    ));
                ids.Add(productId);
            }
            goodsIDs = ids.ToArray();
        }
        return goods.ToArray();
    }

    private float GetFactor(JEOfferManager.CoinOffer[] offers)
    {
        // Returns the factor of the first non-null offer that matches the active offer, otherwise
        // 1.
        if (offers != null)
        {
            foreach (var c in offers)
            {
                if (c != null && JEOfferManager.GetActiveOffer() == c.offer)
                {
                    return c.factor;
                }
            }
        }
        return 1;
    }
}

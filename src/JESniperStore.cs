/*
 * Supplies the Soomla store with its asset definitions by implementing IStoreAssets: a single coin
 * currency, no categories, and goods and currency packs collected from the store items held by
 * JESniperStoreController.Current. Each call to GetGoods or GetCurrencyPacks rebuilds its array
 * from that shared list, so the controller must exist before these methods run.
 */
using System;
using System.Collections.Generic;
using Soomla.Store;


public class JESniperStore : IStoreAssets
{
	public const string CURRENCY_ITEM_ID = "currency_coins";
	
	public JESniperStore()
	{
	}
	
	#region Version and Currencies
	public static VirtualCurrency CURRENCY_COINS = new VirtualCurrency (
		"Coins",
		string.Empty,
		"currency_coins"
		);
	#endregion
	
	
	public enum AllPurchases {
		/// <summary>
		/// Starting at 1 makes the later members count up from there, so PremiumVersion is 2 and
		/// UnlockAllLevels is 3.
		/// </summary>
		Fallback = 1,
		
		//Unlocks
		PremiumVersion,
		UnlockAllLevels,
		UnlockAllWeapons,
		
		//Gold packs
		GoldPackSmall,
		GoldPackMedium,
		GoldPackLarge,
		GoldPackXLarge,
		GoldPackMega,
		
		HeroScout,
		GoldPackOffer1,
		HeroOffer1,
		HeroMechanic,
		HeroOffer2,
		HeroOffer3,
		
		//Ruby packs
		RubyPackSmall,
		RubyPackMedium,
		RubyPackLarge,
		RubyPackXLarge,
		RubyPackMega,
	}

	public int GetVersion() {
		return 105;
	}
	
	#region item information

	public static List<JEStoreItem> items {
		get {
			return JESniperStoreController.Current.storeItems;
		}
	}

	#endregion

	public VirtualCurrencyPack[] GetCurrencyPacks() {
		List<VirtualCurrencyPack> currencyPacks = new List<VirtualCurrencyPack> ();

		// Packs keep the order of the items, and each item may add none or several.
		foreach (JEStoreItem item in items) {
			currencyPacks.AddRange(item.GetCurrency());
		}
		
		return currencyPacks.ToArray();
	}

	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[]{CURRENCY_COINS};
	}

	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[0];
	}

	public VirtualGood[] GetGoods() {
		List<VirtualGood> goods = new List<VirtualGood> ();
		
		foreach (JEStoreItem item in items) {
			goods.AddRange(item.GetGoods());
		}
		
		return goods.ToArray();
	}
}

using UnityEngine;
using System;

[Serializable]
public class IAPSungoAsset : Soomla.Store.IStoreAssets  
{
    [ReadOnly][SerializeField]
    private int version;
    private Soomla.Store.VirtualCurrency[] currencies;
	private Soomla.Store.VirtualCurrencyPack[] currencyPacks;

	public IAPSungoAsset(TextAsset textasset) {
        // Expects "version", "currency" and "currency_pack" keys; if any is missing, the indexer
        // throws.
        System.Collections.Generic.Dictionary<string, object> jsondict = MiniJSON.Json.Deserialize(textasset.ToString()) as System.Collections.Generic.Dictionary<string, object>;
        // A version that is not a string, or not numeric, leaves version at 0.
        int.TryParse(jsondict["version"] as string, out version);

        // currency
        System.Collections.Generic.List<Soomla.Store.VirtualCurrency> currencylist = new System.Collections.Generic.List<Soomla.Store.VirtualCurrency>();
        System.Collections.Generic.List<object> currencyObjlist = jsondict["currency"] as System.Collections.Generic.List<object>;
        foreach (object currencyObj in currencyObjlist) {
            System.Collections.Generic.Dictionary<string, object>  tmpdict = currencyObj as System.Collections.Generic.Dictionary<string, object>;
            currencylist.Add(new Soomla.Store.VirtualCurrency(
                tmpdict["name"].ToString(), tmpdict["description"].ToString(), tmpdict["itemid"].ToString()));
        }
        currencies = currencylist.ToArray();
        
        // currencypack
        System.Collections.Generic.List<Soomla.Store.VirtualCurrencyPack> currencypacklist = new System.Collections.Generic.List<Soomla.Store.VirtualCurrencyPack>();
        currencyObjlist = jsondict["currency_pack"] as System.Collections.Generic.List<object>;
        foreach (object currencyObj in currencyObjlist) {
            System.Collections.Generic.Dictionary<string, object>  tmpdict = currencyObj as System.Collections.Generic.Dictionary<string, object>;
            // The product id serves as the pack's item id and its market id; bad amount or price
            // text parses as 0.
            currencypacklist.Add(new Soomla.Store.VirtualCurrencyPack(tmpdict["name"].ToString(), tmpdict["description"].ToString(), 
                tmpdict["productid"].ToString(), Common.IntParse(tmpdict["currency_number"].ToString(), 0), tmpdict["currency_itemid"].ToString(), 
                new Soomla.Store.PurchaseWithMarket(tmpdict["productid"].ToString(), Common.FloatParse(tmpdict["price"].ToString(), 0f)) ) );
        }
        currencyPacks = currencypacklist.ToArray();
	}



	public int GetVersion() {
		return version;
	}

	public Soomla.Store.VirtualCurrency[] GetCurrencies() {
		return currencies;
	}
	
	/// <summary>
	/// No goods or categories are sold, so these return empty arrays rather than null.
	/// </summary>
	public Soomla.Store.VirtualGood[] GetGoods() {
		return new Soomla.Store.VirtualGood[0];
	}
	
	public Soomla.Store.VirtualCurrencyPack[] GetCurrencyPacks() {
		return currencyPacks;
	}
	
	public Soomla.Store.VirtualCategory[] GetCategories() {
		return new Soomla.Store.VirtualCategory[0];
	}
}

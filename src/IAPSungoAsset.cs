/*
 * Builds the Soomla store asset lists from a JSON text asset: a version, virtual currencies from
 * currency, and currency packs from currency_pack. Goods and categories are always empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Soomla.Store;

[Serializable]
public class IAPSungoAsset : IStoreAssets  
{
    [ReadOnly][SerializeField]
    private int version;
    private VirtualCurrency[] currencies;
	private VirtualCurrencyPack[] currencyPacks;

	public IAPSungoAsset(TextAsset textasset) {
        Dictionary<string, object> jsondict = MiniJSON.Json.Deserialize(textasset.ToString()) as Dictionary<string, object>;
        // Read with as string, so the version must be a quoted string in the JSON; a number gives
        // null and version stays 0.
        int.TryParse(jsondict["version"] as string, out version);

        // currency
        List<VirtualCurrency> currencylist = new List<VirtualCurrency>();
        // A missing list or entry key throws; each currency needs name, description and itemid.
        List<object> currencyObjlist = jsondict["currency"] as List<object>;
        foreach (object currencyObj in currencyObjlist) {
            Dictionary<string, object>  tmpdict = currencyObj as Dictionary<string, object>;
            currencylist.Add(new VirtualCurrency(
                tmpdict["name"].ToString(), tmpdict["description"].ToString(), tmpdict["itemid"].ToString()));
        }
        currencies = currencylist.ToArray();
        
        // currencypack
        List<VirtualCurrencyPack> currencypacklist = new List<VirtualCurrencyPack>();
        currencyObjlist = jsondict["currency_pack"] as List<object>;
        foreach (object currencyObj in currencyObjlist) {
            Dictionary<string, object>  tmpdict = currencyObj as Dictionary<string, object>;
            // productid serves as both the item id and the market product id, and currency_itemid
            // names the currency the pack grants. A bad currency_number or price becomes 0; for
            // example, price "0.99" gives 0.99.
            currencypacklist.Add(new VirtualCurrencyPack(tmpdict["name"].ToString(), tmpdict["description"].ToString(), 
                tmpdict["productid"].ToString(), Common.IntParse(tmpdict["currency_number"].ToString(), 0), tmpdict["currency_itemid"].ToString(), 
                new PurchaseWithMarket(tmpdict["productid"].ToString(), Common.FloatParse(tmpdict["price"].ToString(), 0f)) ) );
        }
        currencyPacks = currencypacklist.ToArray();
	}



	public int GetVersion() {
		return version;
	}

	public VirtualCurrency[] GetCurrencies() {
		return currencies;
	}
	
	public VirtualGood[] GetGoods() {
		return new VirtualGood[0];
	}
	
	public VirtualCurrencyPack[] GetCurrencyPacks() {
		return currencyPacks;
	}
	
	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[0];
	}
}

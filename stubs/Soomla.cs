// Stand-in for the Soomla Store billing SDK (Soomla.Store): keeps the store assets; a purchase answers unpaid unless a test sets TestPaid.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Soomla.Store {
	public interface IStoreAssets {
		int GetVersion();
		VirtualCurrency[] GetCurrencies();
		VirtualGood[] GetGoods();
		VirtualCurrencyPack[] GetCurrencyPacks();
		VirtualCategory[] GetCategories();
	}

	public abstract class VirtualItem {
		/// <summary>
		/// This stub drops the name, description and item id; in Soomla, a virtual item keeps them
		/// as its Name, Description and ItemId.
		/// </summary>
		protected VirtualItem(string name, string description, string itemId) { }
	}

	public class VirtualCurrency : VirtualItem {
		public VirtualCurrency(string name, string description, string itemId) : base(name, description, itemId) {}
	}

	public abstract class PurchasableVirtualItem : VirtualItem {
		public PurchaseType PurchaseType;
		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType) : base(name, description, itemId) { PurchaseType = purchaseType; }
	}

	public class VirtualCurrencyPack : PurchasableVirtualItem {
		public int CurrencyAmount;
		public string CurrencyItemId;
		public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) { CurrencyAmount = currencyAmount; CurrencyItemId = currencyItemId; }
	}

	public class VirtualGood {}

	public class VirtualCategory {}

	public abstract class PurchaseType {}

	public class PurchaseWithMarket : PurchaseType {
		public MarketItem MarketItem;
		public PurchaseWithMarket(string productId, double price) { MarketItem = new MarketItem(productId, price); }
	}

	public class MarketItem {
		public string ProductId, MarketPriceAndCurrency;
		public double Price;
		public MarketItem(string productId, double price) { ProductId = productId; Price = price; }
	}

	public static class StoreEvents {
		public static Action OnSoomlaStoreInitialized;
		public static Action<List<MarketItem>> OnMarketItemsRefreshFinished;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static Action<string> OnUnexpectedErrorInStore;
	}

	public static class StoreInfo {
		public static PurchasableVirtualItem GetPurchasableItemWithProductId(string productId) {
			foreach (VirtualCurrencyPack p in SoomlaStore.Assets.GetCurrencyPacks())
				if (p.PurchaseType is PurchaseWithMarket m && m.MarketItem.ProductId == productId) return p;
			return null;
		}
	}

	public static class StoreInventory {
		internal static readonly Dictionary<string, int> balances = new Dictionary<string, int>();
		public static int GetItemBalance(string itemId) { return balances.GetValueOrDefault(itemId); }
		public static void TakeItem(string itemId, int amount) { balances[itemId] = GetItemBalance(itemId) - amount; }
	}

	public static class SoomlaStore {
		internal static IStoreAssets Assets;
		public static bool IabServiceStarted;
		public static bool TestPaid;  // only a test sets it: then BuyMarketItem answers paid

		public static void Initialize(IStoreAssets storeAssets) {
			Assets = storeAssets;
			StoreEvents.OnSoomlaStoreInitialized?.Invoke();
		}

		/// <summary>
		/// This stub only sets a flag and starts no billing service, unlike Soomla.
		/// </summary>
		public static void StartIabServiceInBg() { IabServiceStarted = true; }

		public static void StopIabServiceInBg() { IabServiceStarted = false; }

		public static void RefreshMarketItemsDetails() {
			var items = new List<MarketItem>();
			foreach (VirtualCurrencyPack p in Assets.GetCurrencyPacks()) {
				if (!(p.PurchaseType is PurchaseWithMarket m)) continue;
				// The price text is made from the asset's own price in dollars with two decimals;
				// in Soomla this field comes from the market's reply.
				m.MarketItem.MarketPriceAndCurrency = "$" + m.MarketItem.Price.ToString("F2", CultureInfo.InvariantCulture);
				items.Add(m.MarketItem);
			}
			StoreEvents.OnMarketItemsRefreshFinished?.Invoke(items);
		}

		public static void BuyMarketItem(string productId, string payload) {
			PurchasableVirtualItem item = StoreInfo.GetPurchasableItemWithProductId(productId);
			StoreEvents.OnMarketPurchaseStarted?.Invoke(item);
			if (!TestPaid) {
				StoreEvents.OnMarketPurchaseCancelled?.Invoke(item);
				return;
			}
			var pack = (VirtualCurrencyPack)item;
			StoreInventory.balances[pack.CurrencyItemId] = StoreInventory.GetItemBalance(pack.CurrencyItemId) + pack.CurrencyAmount;
			StoreEvents.OnMarketPurchase?.Invoke(item, payload, new Dictionary<string, string>());
		}

		// Clears the subscribers and the state (TestPaid too); called when a scene is unloaded and by test setup.
		public static void Reset() {
			StoreEvents.OnSoomlaStoreInitialized = null;
			StoreEvents.OnMarketItemsRefreshFinished = null;
			StoreEvents.OnMarketPurchaseStarted = null;
			StoreEvents.OnMarketPurchase = null;
			StoreEvents.OnMarketPurchaseCancelled = null;
			StoreEvents.OnUnexpectedErrorInStore = null;
			Assets = null;
			IabServiceStarted = TestPaid = false;
			StoreInventory.balances.Clear();
		}
	}
}

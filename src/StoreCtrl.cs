/*
 * Runs the in-game shop: it subscribes to the Soomla store events, initializes the store from the
 * Data/iap text asset, builds one IABItemUICtrl row per currency pack, sells tools for Sungo and
 * grants a video reward. ShopWindow(true) builds the rows once, refreshes tool counts and prices,
 * starts the background billing service and swaps the Sungo bar for the store panel. Real-money
 * purchases go from BuyItem through Soomla to OnMarketPurchase, which moves the bought amount from
 * Soomla's inventory into PlayerData. HasVideo polls the ad manager every 10 seconds until a video
 * is ready.
 */
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;
using UnityEngine.UI;

public class StoreCtrl : MonoBehaviour {
    const string iapSource = "Data/iap";

    [SerializeField]
    Text[] sungoText;

    [SerializeField]
    List<Sprite> sungoPic = new List<Sprite>();
    [SerializeField]
    PlayerData playerData;
    [SerializeField]
    RewardController rewardController;
    [SerializeField]
    GameObject storeUI;
    [SerializeField]
    GameObject sungoUI;

    [SerializeField]
    GameObject iapItemContenter;
    [SerializeField]
    GameObject iapItemPrefab;

    /// <summary>
    /// Describes the currency packs; also the source of rows when no market details have arrived
    /// yet.
    /// </summary>
    IAPSungoAsset sungoAsset;

    [SerializeField]
    GameObject videoUI;
    [SerializeField]
    GameObject rewardPanel;
    [SerializeField]
    Button rewardPanelBtn;
    [SerializeField]
    Image rewardPanelImg;
    [SerializeField]
    LangTextCtrl rewardPanelText;
    [SerializeField]
    LangTextCtrl rewardPanelTitle;
    [SerializeField]
    Sprite rewardSprite;
    [SerializeField]
    Text rewardPanelCount;

    public AdMgr _adMgr;
    public GameController _gameController;
    public LangMgr _langMgr;
    public SoundController _soundController;

    /// <summary>
    /// Running video poll; null means the reward was claimed and ShopWindow should start a new
    /// poll.
    /// </summary>
    IEnumerator videoCoroutine;

    [SerializeField]
    GameObject waitingUI;

    /// <summary>
    /// Market details sorted cheapest first; empty until OnMarketItemsRefreshFinished has run.
    /// </summary>
    List<MarketItem> marketItems = new List<MarketItem>();

    [Header("Read Only Values")]
    [ReadOnly][SerializeField]
    bool initial;
    [ReadOnly][SerializeField]
    bool serviceOn;

    [SerializeField]
    List<Text> toolItemText = new List<Text>();
    [SerializeField]
    Text toolShuffleText;
    [SerializeField]
    Text toolShowpairText;
    [SerializeField]
    Text toolAddTimeText;


    void Start () {
		StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
		StoreEvents.OnMarketItemsRefreshFinished += OnMarketItemsRefreshFinished;
		StoreEvents.OnMarketPurchaseStarted += OnMarketPurchaseStarted;
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
        StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;

		// The store must be initialized with this asset before the billing service or any purchase
		// is used.
		sungoAsset = new IAPSungoAsset((Resources.Load(iapSource)) as TextAsset);
		SoomlaStore.Initialize(sungoAsset);

        videoUI.SetActive(false);
        // The offer is hidden first so the poll loop runs until a video is found.
        videoCoroutine = HasVideo();
        StartCoroutine(videoCoroutine);
	}

    void InitialSungoItem()
    {
        if (initial)
            return;

        // Live market details give localized prices; without them the asset's packs are shown with
        // a dollar price, e.g. 0.99 shows "US 0.99".
        if (marketItems.Count > 0)
        {
            int count = 0;
            foreach (MarketItem mkItem in marketItems)
            {
                // Product ids that are not currency packs get no row but still advance the sprite
                // index.
                VirtualCurrencyPack pack = GetItem(mkItem.ProductId) as VirtualCurrencyPack;
                if (pack != null)
                {
                    IABItemUICtrl item = (Instantiate(iapItemPrefab) as GameObject).GetComponent<IABItemUICtrl>();
                    item.transform.SetParent(iapItemContenter.transform, false);
                    item.Initial(sungoPic[count], pack.CurrencyAmount, mkItem.MarketPriceAndCurrency, mkItem.ProductId, this, _soundController);
                }
                // The sprite index stops at the last sprite, so extra packs reuse it, e.g. 3
                // sprites and 5 packs use sprites 0, 1, 2, 2, 2.
                if(count < sungoPic.Count - 1)
                    count++;
            }
        }
        else
        {
            VirtualCurrencyPack[] packs = sungoAsset.GetCurrencyPacks();
            int count = 0;
            foreach (VirtualCurrencyPack vcpack in packs)
            {
                PurchaseWithMarket realItem = vcpack.PurchaseType as PurchaseWithMarket;
                if (realItem != null)
                {
                    IABItemUICtrl item = (Instantiate(iapItemPrefab) as GameObject).GetComponent<IABItemUICtrl>();
                    item.transform.SetParent(iapItemContenter.transform, false);
                    item.Initial(sungoPic[count], vcpack.CurrencyAmount, "US " + realItem.MarketItem.Price.ToString("F2"), realItem.MarketItem.ProductId, this, _soundController);
                }

                if (count < sungoPic.Count - 1)
                    count++;
            }
        }
        initial = true;
    }

    public void ShopWindow(bool on)
    {
	    if(on)
        {
            InitialSungoItem();
           	UpdateToolText();
            // Restarts the poll only after a reward was claimed; while polling or showing the
            // offer, videoCoroutine stays set.
            if (videoCoroutine == null)
            {
                videoCoroutine = HasVideo();
                StartCoroutine(videoCoroutine);
            }
        }

        // These also run on close, stopping the billing service and refreshing the Sungo bar
        // before it is shown again.
        SetService(on);
        UpdateSungoText();
        sungoUI.SetActive(!on);
        storeUI.SetActive(on);
    }
        
    public IEnumerator HasVideo()
    {
        // Loops while the offer is hidden: shows it once a Chartboost video is ready, otherwise
        // requests one and tries again after 10 seconds.
        while(!videoUI.activeSelf)
        {
            if (_adMgr.IsVideoAvailable("Chartboost"))
            {
                // Clears earlier claim listeners so OnVideoFinished adds only one.
                rewardPanelBtn.onClick.RemoveAllListeners();
                videoUI.SetActive(true);
                break;
            }
            else
            {
                _adMgr.RequestVideo();
                yield return new WaitForSeconds(10);
            }
        }
        if (videoUI.activeSelf)
        {
            // Subscribes only once the offer is visible; the claim handler removes this listener
            // again.
            _adMgr.onCBVideoFinished.AddListener(OnVideoFinished);
        }
    }

    public void OnVideoFinished()
    {
        rewardPanel.SetActive(true);
        rewardPanelImg.sprite = rewardSprite;
        rewardPanelTitle.UpdateSingle("watchMovie", _langMgr.GetText("watchMovie"));
        rewardPanelText.UpdateSingle("sungo", _langMgr.GetText("sungo"));
        rewardPanelCount.text = "x3";
        // Claiming grants 3 Sungo, saves, hides the offer, unsubscribes, requests the next video
        // and clears videoCoroutine so the next ShopWindow(true) polls again.
        rewardPanelBtn.onClick.AddListener(()=>{
            playerData.Sungo += 3;
            playerData.Save();

            UpdateSungoText();
            videoUI.SetActive(false);
            _adMgr.onCBVideoFinished.RemoveListener(OnVideoFinished);
            _adMgr.RequestVideo();
            videoCoroutine = null;
        });
    }

    public void BuyTool(string toolstr)
    {
        // Case-insensitive parse, e.g. "addtime" gives AddTime; an unknown name throws. The enum
        // value indexes TOOL_PRICE.
        ToolType tool = (ToolType)System.Enum.Parse(typeof(ToolType), toolstr, true);

        int sungo = _gameController.TOOL_PRICE[(int)tool];

        string analyticsKey = "StoreBuy:";

        // With too little Sungo nothing happens; otherwise the price buys 10 uses of the chosen
        // tool.
        if (playerData.Sungo >= sungo)
        {
            _soundController.PlayUISFX("Cash");
            playerData.Sungo -= sungo;

            if (tool == ToolType.Shuffle)
            {
                playerData.ToolShuffle += 10;
                analyticsKey += "Shuffle";
            }
            else if (tool == ToolType.ShowPair)
            {
                playerData.ToolFind += 10;
                analyticsKey += "ShowPair";
            }
            else if (tool == ToolType.AddTime)
            {
                playerData.ToolAddTime += 10;
                analyticsKey += "AddTime";
            }

            UpdateSungoText();
            UpdateToolText();

            playerData.Save();

            GA.API.Business.NewEvent(analyticsKey, "Sungo", 1);
        }
    }

    void UpdateSungoText()
    {
        for (int i = 0; i < sungoText.Length; i++)
        {
            sungoText[i].text = playerData.Sungo.ToString();
        }
    }

    void UpdateToolText()
    {
        toolShuffleText.text = playerData.ToolShuffle.ToString();
        toolShowpairText.text = playerData.ToolFind.ToString();
        toolAddTimeText.text = playerData.ToolAddTime.ToString();

        int[] toolPrice = _gameController.TOOL_PRICE;

        for (int i = 0; i < toolPrice.Length; i++)
        {
            int p = toolPrice[i];
            toolItemText[i].text = p.ToString();
            // Prices the player cannot afford show in red; toolItemText needs at least as many
            // entries as TOOL_PRICE.
            toolItemText[i].color = playerData.Sungo < p ? Color.red : Color.white;
        }
    }
		
	#region IAP
	public void SetService(bool on){
		if (serviceOn != on) {
			serviceOn = on;
			if (serviceOn) {
				SoomlaStore.StartIabServiceInBg ();
			} else {
				SoomlaStore.StopIabServiceInBg ();
			}
		}
	}

	public void RefreshMarketItems(){
		SoomlaStore.RefreshMarketItemsDetails ();
	}

	public void BuyItem(string productId, string payload){
		// The analytics event is sent as soon as the purchase is requested, before Soomla reports
		// success or cancellation.
		SoomlaStore.BuyMarketItem(productId, payload);
        GA.API.Business.NewEvent(productId, "Cash", 1);
    }

	public PurchasableVirtualItem GetItem(string productid){
		return StoreInfo.GetPurchasableItemWithProductId (productid);
	}

	public void OnSoomlaStoreInitialized() {}

	public void OnMarketItemsRefreshFinished(List<MarketItem> items) {
		marketItems = items;
        // Rows are built only once, so a refresh that arrives after the shop was first opened does
        // not change them.
        marketItems.Sort((MarketItem a,MarketItem b)=>{return a.Price.CompareTo(b.Price); });
	}
		
	private void OnMarketPurchaseStarted(PurchasableVirtualItem pvi) {
        waitingUI.SetActive(true);
		CallIABMessage("Purchase started...");
	}

	public void OnMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {
        waitingUI.SetActive(false);
        VirtualCurrencyPack pack = pvi as VirtualCurrencyPack;
        // The amount is taken out of Soomla's own balance and added to PlayerData.Sungo, the
        // balance the game reads; anything other than a currency pack with a positive amount is
        // reported as an error.
        if (pack != null && pack.CurrencyAmount > 0)
        {
            StoreInventory.TakeItem(pack.CurrencyItemId,pack.CurrencyAmount);
            playerData.Sungo += pack.CurrencyAmount;
            playerData.Save();
            UpdateSungoText();
            UpdateToolText();

            CallIABMessage("Sungo purchased.");
        }
        else
        {
            CallIABMessage("Something error!");
        }

	}

	private void OnMarketPurchaseCancelled(PurchasableVirtualItem pvi) {
        waitingUI.SetActive(false);
        CallIABMessage("Purchase cancelled");
	}

    public void OnUnexpectedErrorInStore(string message)
    {
        Debug.LogWarning("UnexpectedErrorInStore:\n" + message);
        waitingUI.SetActive(false);
        CallIABMessage("Purchase Error.");
    }

	/// <summary>
	/// Messages are only logged, not shown to the player.
	/// </summary>
	void CallIABMessage (string msg){
		Debug.Log (msg);
	}
	#endregion

}

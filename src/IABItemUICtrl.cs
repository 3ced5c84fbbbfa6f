/*
 * One currency-pack row in the store: StoreCtrl fills it through Initial, and the buy button
 * passes the stored product id back to StoreCtrl.BuyItem with an empty payload and plays the cash
 * sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class IABItemUICtrl : MonoBehaviour {

    [SerializeField]
    Text numberText;
    [SerializeField]
    Image sungoIcon;
    [SerializeField]
    Button buyButton;
    [SerializeField]
    Text priceText;
    [ReadOnly][SerializeField]
    string productid;

    StoreCtrl shopCtrl;
    SoundController soundCtrl;

    public void Initial(Sprite _sungo, int _sungoNumber, string _price, string _productid, StoreCtrl _shopCtrl, SoundController _soundController)
    {
        sungoIcon.sprite = _sungo;
        numberText.text = _sungoNumber.ToString();
        priceText.text = _price;
        productid = _productid;

        shopCtrl = _shopCtrl;
        soundCtrl = _soundController;
    }

    /// <summary>
    /// Initial must have run first, because the store and sound controller references are only set
    /// there.
    /// </summary>
    public void OnBuyClick()
    {
        shopCtrl.BuyItem(productid, string.Empty);
        soundCtrl.PlayUISFX("Cash");
    }
}

/*
 * Builds the animal gallery tiles the first time the panel is shown, then refreshes the unlocked
 * tiles whenever the unlocked count has changed. Tiles are keyed "01", "02" and so on, so every
 * name returned by GetAnimalList must be one of those keys or the lookup throws.
 */
using UnityEngine;
using System.Collections.Generic;

public class GalleryUICtrl : MonoBehaviour {

    [SerializeField]
    PlayerData playerData;
    [SerializeField]
    GameObject galleryItemPrefab;
    [SerializeField]
    Transform galleryContent;
    [SerializeField]
    LangMgr langMgr;

    /// <summary>
    /// Unlocked count at the last refresh; a different count re-applies sprite and text to every
    /// unlocked tile.
    /// </summary>
    int unlockAnimalCount = 0;

    Dictionary<string, GalleryItemUICtrl> itemCtrls = new Dictionary<string, GalleryItemUICtrl>();

    void OnEnable()
    {
        List<string> animalList = playerData.GetAnimalList();

        if (itemCtrls.Count == 0)
        {
            int animalCount = playerData.GetAllAnimalCount();
            for (int i = 0; i < animalCount; i++)
            {
                GameObject go = Instantiate(galleryItemPrefab) as GameObject;
                go.transform.SetParent(galleryContent, false);
                // The key is the one-based index padded to two digits, e.g. i = 0 gives "01" and i
                // = 11 gives "12".
                itemCtrls[(i + 1).ToString("d2")] = go.GetComponent<GalleryItemUICtrl>();
            }
        }

        if (unlockAnimalCount != animalList.Count)
        {
            unlockAnimalCount = animalList.Count;
            foreach (string ani in animalList)
            {
                itemCtrls[ani].img.sprite = playerData.GetAnimalSprite(ani);
                itemCtrls[ani].langCtrl.SetLangKey("animal_" + ani);
                itemCtrls[ani].langCtrl.SetText(langMgr.GetText("animal_"+ani));
            }
        }
    }
}

/*
 * Localizes the UI: the chosen language's strings and sprites are loaded from a JSON asset and
 * pushed into every LangTextCtrl, LangImageCtrl and LangSpriteCtrl under the target roots,
 * including inactive ones. The language is saved to player data on each load, and Start reapplies
 * the saved one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LangMgr : MonoBehaviour {

	[SerializeField]
	private PlayerData playerData;
	[SerializeField]
	private TextAsset langAsset;
	[SerializeField]
	private List<GameObject> targetRoots = new List<GameObject>();
	private Dictionary<string, string> langData = new Dictionary<string, string>();
	[SerializeField]
	private List<LangSpriteData> langSprite = new List<LangSpriteData>();
	private Dictionary<string, Sprite> langSpriteData = new Dictionary<string, Sprite>();


	private void Start() {
		LoadLangAssetAndUpdate(playerData.Lang);
	}


    public void LoadLangAssetAndUpdate(string langstr) {
		// Enum.Parse throws if the name is not a SystemLanguage member.
		LoadLangAssetAndUpdate((SystemLanguage)Enum.Parse(typeof(SystemLanguage), langstr));
    }

	public void LoadLangAssetAndUpdate(SystemLanguage lang) {
		// Unknown means the device language is used.
		if (lang == SystemLanguage.Unknown) {
			lang = Application.systemLanguage;
		}
		playerData.Lang = lang;
		playerData.Save();
		
		Dictionary<string, object> jsondict = MiniJSON.Json.Deserialize(langAsset.ToString()) as Dictionary<string, object>;
		string key = lang.ToString();
		// Missing languages fall back to English; if English is missing too, the lookup below
		// throws.
		if (!jsondict.ContainsKey(key)) {
			key = SystemLanguage.English.ToString();
		}
		Dictionary<string, object> tmpdict = jsondict[key] as Dictionary<string, object>;
		foreach(KeyValuePair<string, object> item in tmpdict)
		{
			// langData is not cleared, so a key that the new language lacks keeps its previous
			// text. Literal \n sequences become real newlines.
			langData[item.Key] = item.Value.ToString().Replace(@"\n", Environment.NewLine);
		}
		UpdateLangText();

		langSpriteData.Clear();
		foreach (LangSpriteData item in langSprite) {
			if (item.key.Length > 0) {
				// Only English and ChineseTraditional choose their own sprite column; every other
				// language, Japanese included, gets the English sprite. Empty keys are skipped.
				switch(lang)
				{
				case SystemLanguage.English:
					langSpriteData[item.key] = item.eng;
					break;
				case SystemLanguage.ChineseTraditional:
					langSpriteData[item.key] = item.cht;
					break;
				default:
					langSpriteData[item.key] = item.eng;
					break;
				}
			}
		}
		UpdateLangSprite();
	}

	public void UpdateLangText()
	{
		foreach(GameObject gameObj in targetRoots) {
			LangTextCtrl[] langTexts = gameObj.GetComponentsInChildren<LangTextCtrl>(true);
			foreach (LangTextCtrl item in langTexts) {
				item.SetText( GetText(item.langKey) );
			}
		}
	}

	public void UpdateLangSprite()
	{
		foreach(GameObject gameObj in targetRoots) {
			LangImageCtrl[] langImages = gameObj.GetComponentsInChildren<LangImageCtrl>(true);
			foreach (LangImageCtrl item in langImages) {
				item.SetSprite( GetSprite(item.langKey) );
			}
			LangSpriteCtrl[] langSprites = gameObj.GetComponentsInChildren<LangSpriteCtrl>(true);
			foreach (LangSpriteCtrl item in langSprites) {
				item.SetSprite( GetSprite(item.langKey) );
			}
		}
	}

	public string GetText(string key)
	{
		string str = string.Empty;
		// An empty key returns an empty string without a warning; an unknown key logs a warning
		// and returns null, since TryGetValue clears str.
		if ( key != string.Empty && ! langData.TryGetValue(key, out str)) {
			Debug.LogWarning("Lang Key is Wrong! "+key);
		}
		return str;
	}

	public Sprite GetSprite(string key)
	{
		Sprite img = default(Sprite);
		// Same rule as GetText: an unknown key gives a null sprite.
		if (key != string.Empty && !langSpriteData.TryGetValue(key, out img)) {
			Debug.LogWarning("Lang Key is Wrong! "+key);
		}
		return img;
	}
}


[Serializable]
public class LangSpriteData
{
    /// <summary>
    /// Holds one sprite per language for a key; LangMgr does not read japan.
    /// </summary>
    public string key;
    public Sprite eng;   //  英文
    public Sprite cht;   //  繁體
    public Sprite japan;    //  日文
}

/*
 * Shows a localized string on the attached Text, filling in stored parameters with string.Format.
 * The key and parameters are stored first, then SetText supplies the translated template.
 * UpdateParam later re-formats that cached template with new values without looking the text up
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LangTextCtrl : MonoBehaviour {

    public string langKey = string.Empty;

    [Header("Read Only Values")]
    [ReadOnly][SerializeField]
    string[] paramStrs;
    [ReadOnly][SerializeField]
    string oriContentCache;

	/// <summary>
	/// Only stores the key and parameters; the displayed text changes on the next SetText.
	/// </summary>
	public void SetLangKey(string key, params string[] strs) {
        langKey = key;
        paramStrs = strs;
    }

    public void UpdateSingle(string key, string content, params string[] strs)
    {
        langKey = key;
        paramStrs = strs;

        SetText(content);
    }

	/// <summary>
	/// Example: template "Level {0}" with parameters {"3"} shows "Level 3"; with no parameters the
	/// template is shown as is, so literal braces only display correctly when no parameters are
	/// set.
	/// </summary>
	public void SetText(string content){
        oriContentCache = content;
        if (paramStrs.Length > 0)
        {
            GetComponent<Text>().text = string.Format(oriContentCache, paramStrs);
        }
        else
        {
            GetComponent<Text>().text = oriContentCache;
        }
	}

    /// <summary>
    /// Reuses oriContentCache, so SetText or UpdateSingle must have supplied a template before this
    /// is called.
    /// </summary>
    public void UpdateParam(params string[] strs)
    {
        paramStrs = strs;
        if (paramStrs.Length > 0)
        {
            GetComponent<Text>().text = string.Format(oriContentCache, paramStrs);
        }
        else
        {
            GetComponent<Text>().text = oriContentCache;
        }
    }
}

/*
 * Stores a string key and sets the sprite of the UI Image on this GameObject.
 */
using UnityEngine;

[RequireComponent(typeof (UnityEngine.UI.Image))]
public class LangImageCtrl : MonoBehaviour
{
    public string langKey = string.Empty;

    public void SetSprite(Sprite content)
    {
        GetComponent<UnityEngine.UI.Image>().sprite = content;
    }
}

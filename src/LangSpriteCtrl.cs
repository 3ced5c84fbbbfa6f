/*
 * Stores a string key and sets the sprite of this GameObject's SpriteRenderer.
 */
using UnityEngine;

[RequireComponent(typeof (SpriteRenderer))]
public class LangSpriteCtrl : MonoBehaviour
{
    public string langKey = string.Empty;

    public void SetSprite(Sprite content)
    {
        GetComponent<SpriteRenderer>().sprite = content;
    }
}

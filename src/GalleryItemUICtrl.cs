/*
 * Holds references to one gallery tile's image and localized label.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryItemUICtrl : MonoBehaviour {

    public Image img;
    public LangTextCtrl langCtrl;
}

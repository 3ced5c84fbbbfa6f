/*
 * Turns on one toggle in a serialized list by index, ignoring indexes outside the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToggleItemList : MonoBehaviour {
    [SerializeField]
    List<Toggle> toggleItemList = new List<Toggle>();

    public void SetToggleOn(int index)
    {
        if (index >= 0 && index < toggleItemList.Count)
        {
            toggleItemList[index].isOn = true;
        }
    }
}

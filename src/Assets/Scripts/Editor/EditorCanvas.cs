/*
 * Shows the one panel in PanelList that the dropdown index selects and hides all the others.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditorCanvas : MonoBehaviour
{
    public List<GameObject> PanelList = new List<GameObject>();

    public void OnDropdownChange(int val)
    {
        foreach (GameObject obj in PanelList)
        {
            obj.SetActive(false);
        }

        PanelList[val].SetActive(true);
    }
}

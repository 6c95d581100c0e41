/*
 * Shows a building's roof value as a masked bar and as a text label of 100 minus that value, and
 * toggles a set of roof UI objects together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoofInfoScript : MonoBehaviour
{
    public BuildingLogic BuildingReference;
    public RectTransform MaskTransform;
    public RectTransform BorderTransform;
    public RectTransform OverlayTransform;
    public Text IntegrityValue;
    public List<GameObject> RoofComponents = new List<GameObject>();

    public void RoofUpdate()
    {
        // Roof 25 with border height 80 gives mask height 20 and a label of 75.
        MaskTransform.SetHeight(BuildingReference.Roof / 100.0f * BorderTransform.GetHeight());
        OverlayTransform.transform.position = BorderTransform.position;
        IntegrityValue.text = (100.0f - BuildingReference.Roof) + string.Empty;
    }

    public void SetVisible(bool val)
    {
        foreach(GameObject gameObject in RoofComponents)
        {
            gameObject.SetActive(val);
        }
    }
}

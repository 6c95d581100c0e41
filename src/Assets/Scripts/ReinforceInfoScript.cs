/*
 * Sizes a mask bar to the building's integrity as a share of the border height, e.g. integrity 50
 * gives half height, and aligns the overlay to the border.
 */
using UnityEngine;

public class ReinforceInfoScript : MonoBehaviour
{
    public BuildingLogic BuildingReference;
    public RectTransform MaskTransform;
    public RectTransform BorderTransform;
    public RectTransform OverlayTransform;

    public void ReinforceUpdate()
    {
        MaskTransform.SetHeight(BuildingReference.Integrity / 100.0f * BorderTransform.GetHeight());
        OverlayTransform.transform.position = BorderTransform.position;
    }
}

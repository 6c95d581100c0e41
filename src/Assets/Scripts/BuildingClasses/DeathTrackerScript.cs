/*
 * Displays a given integer death count in a UI text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeathTrackerScript : MonoBehaviour
{
    public Text DeathValue;

    public BuildingLogic BuildingReference;

    public void SetDeath(int amt)
    {
        DeathValue.text = amt + "";
    }
}

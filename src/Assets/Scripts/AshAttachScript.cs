/*
 * Hides this ash object every frame the attached building reports being destroyed.
 */
using UnityEngine;

public class AshAttachScript : MonoBehaviour
{
    public BuildingLogic BuildingAttached;

    private void Update()
    {
        if (BuildingAttached.IsDestroyed)
        {
            gameObject.SetActive(false);
        }
    }
}

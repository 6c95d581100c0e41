/*
 * Hides this fire object once its building is destroyed, but only when ToBeDestroyed is set.
 */
using UnityEngine;

public class FireAttachScript : MonoBehaviour
{
    public bool ToBeDestroyed;

    public BuildingLogic BuildingAttached;

    void Update()
    {
        if(BuildingAttached.IsDestroyed && ToBeDestroyed)
        {
            gameObject.SetActive(false);
        }
    }
}

/*
 * Each frame sets the object's z from its y plus Foot.y, and marks the foot point with an orange
 * gizmo.
 */
using UnityEngine;

public class ZUpdater : MonoBehaviour
{
    public Vector3 Foot;

    void OnEnable()
    {
        // Applies the z rule on enable, before the first Update.
        Update();
    }

    void Update()
    {
        var newPosition = transform.position;
        // For example, y 2 and Foot.y -0.5 give z 1.5.
        newPosition.z = transform.position.y + Foot.y;
        transform.position = newPosition;
    }

    void OnDrawGizmos()
    {
        if (Camera.current != Camera.main) { return; }

        Gizmos.color = new Color(1.0f, 0.5f, 0.0f, 1.0f);
        Gizmos.DrawWireSphere(transform.position + Foot, 0.1f);
    }
}

/*
 * Draws a colored wire sphere gizmo at the object's position.
 */
using UnityEngine;

public class WiredSphereDrawer : MonoBehaviour
{
    public Color DrawColor = Color.green;
    public float Radius = 0.2f;

    void OnDrawGizmos()
    {
        // Skips drawing for any camera other than the main one.
        if (Camera.current != Camera.main) { return; }

        Gizmos.color = DrawColor;
        Gizmos.DrawWireSphere(transform.position, Radius);
    }
}

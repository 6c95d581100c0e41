/*
 * Draws a magenta sphere and a line along Direction from the object, but only when drawing for the
 * main camera.
 */
using UnityEngine;

public class VectorGizmo : MonoBehaviour {
    public Vector3 Direction;

    void OnDrawGizmos() {
        if(Camera.current != Camera.main) {
            return;
        }

        Gizmos.color = new Color(1,0,1,1);
        Gizmos.DrawWireSphere(transform.position,.1f);
        Gizmos.DrawLine(transform.position, transform.position + Direction);
    }
}

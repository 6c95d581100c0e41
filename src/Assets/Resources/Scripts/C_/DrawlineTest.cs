/*
 * Each frame, draws a fixed red circle at the origin through Drawing.
 */
using UnityEngine;

public class DrawlineTest : MonoBehaviour {
    void Update () {
        Drawing.DrawCircle(new Vector2(0, 0), 1, Color.red, 0.5f, 8);
    }
}

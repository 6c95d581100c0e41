// Replacement for the third-party Drawing asset (a line/circle renderer), written from the game's calls; not the asset's code.
// The drawing asset is a renderer; nothing is drawn here. The call is accepted and ignored.
using UnityEngine;

public static class Drawing
{
    public static void DrawCircle(Vector2 center, int radius, Color color, float width, int segmentsPerQuarter)
    {
    }
}

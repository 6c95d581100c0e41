/*
 * Helpers over sizeDelta, which equals the rect's size only when its anchors coincide. Each setter
 * keeps the other axis.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static void SetSize(this RectTransform rt, Vector2 size)
    {
        rt.sizeDelta = size;
    }

    public static void SetWidth(this RectTransform rt, float width)
    {
        rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
    }

    public static void SetHeight(this RectTransform rt, float height)
    {
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
    }

    public static float GetHeight(this RectTransform rt)
    {
        return rt.sizeDelta.y;
    }
}

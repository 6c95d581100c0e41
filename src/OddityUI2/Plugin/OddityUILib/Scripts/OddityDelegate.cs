/*
 * Shared callback delegate types, with empty methods to assign as do-nothing callbacks.
 */
using UnityEngine;

public class OddityDelegate
{
    public delegate void VoidFn();
    public delegate void VoidObjFn(GameObject obj);
    public delegate void PointScanFn(Vector2 pt);

    public static void EmptyVoidFn()
    {
    }

    public static void EmptyPointScanFn(Vector2 pt)
    {
    }
}

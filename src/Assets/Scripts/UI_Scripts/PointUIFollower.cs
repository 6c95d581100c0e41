using UnityEngine;

//Keeps a UI element where a world point shows on screen
public class PointUIFollower : WorldUIFollower
{
    public Vector3 Point;

    protected override bool HasTarget
    {
        get { return true; }
    }

    protected override Vector3 WorldPoint
    {
        get { return Point; }
    }
}

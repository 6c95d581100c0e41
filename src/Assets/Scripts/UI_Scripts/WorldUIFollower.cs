/*
 * Each LateUpdate, and once on Initialize, projects the world point through the main camera to the
 * screen and back through CameraUI, so the element sits over its target. Subclasses change the
 * point by overriding HasTarget and WorldPoint.
 */
using UnityEngine;

//Keeps a UI element where its world target shows on screen
public class WorldUIFollower : MonoBehaviour
{
    public Camera CameraUI;
    public Transform TargetTransform;
    public Vector3 WorldOffset;

    protected virtual bool HasTarget
    {
        get { return TargetTransform; }
    }

    protected virtual Vector3 WorldPoint
    {
        get { return TargetTransform.position + WorldOffset; }
    }

    public void Initialize()
    {
        Follow();
    }

    void LateUpdate()
    {
        Follow();
    }

    private void Follow()
    {
        if (!CameraUI || !Camera.main || !HasTarget)
        {
            return;
        }

        Vector3 pos = CameraUI.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(WorldPoint));
        pos.z = transform.position.z;
        transform.position = pos;
    }
}

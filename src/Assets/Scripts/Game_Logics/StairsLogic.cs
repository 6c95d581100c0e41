/*
 * Stretches and moves a stairs object so its local reference points Points.Start and Points.End
 * cover StartPosition to EndPosition. Pressing D reruns the fit, and gizmos mark the scaled points
 * in the main camera view.
 */
using UnityEngine;

public class StairsLogic : MonoBehaviour
{
    [System.Serializable]
    public class PointsParam
    {
        public Vector3 Start;
        public Vector3 End;
    }

    public PointsParam Points;
    public Vector3 StartPosition;
    public Vector3 EndPosition;

    public void RescaleStairs()
    {
        // resets the value
        if(EndPosition.y < StartPosition.y)
        {
            Vector3 tempStart = StartPosition;
            StartPosition = EndPosition;
            EndPosition = tempStart;
        }

        // Each axis scale is target span over reference span: positions 4 apart in x with points 2
        // apart give scale 2. Centring at the midpoint lines the points up only when they sit
        // symmetrically about the local origin.
        var PointDistance = Points.End - Points.Start;
        Vector3 Scales = new Vector3((EndPosition.x - StartPosition.x) / PointDistance.x,
                                     (EndPosition.y - StartPosition.y) / PointDistance.y, 
                                     1.0f);
        transform.localScale = Scales;
        transform.position = StartPosition + (EndPosition - StartPosition) * 0.5f;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
            RescaleStairs();
    }

    void OnDrawGizmos()
    {
        if (Camera.current != Camera.main)
            return;

        Gizmos.color = new Color(1.0f, 0.5f, 0);

        // Only x and y are scaled and z is dropped, matching the z scale of 1 set in
        // RescaleStairs; rotation is not applied.
        Vector3 StartWorldSpace = new Vector3(Points.Start.x * transform.localScale.x, Points.Start.y * transform.localScale.y, 0);
        Vector3 EndWorldSpace = new Vector3(Points.End.x * transform.localScale.x, Points.End.y * transform.localScale.y, 0);

        Gizmos.DrawWireSphere(transform.position + StartWorldSpace, 0.05f);
        Gizmos.DrawWireSphere(transform.position + EndWorldSpace, 0.05f);
    }

}

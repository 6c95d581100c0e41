/*
 * Colors a sensor screen by how soon, or how long ago, gas reaches it, using the lowest leak time
 * remaining among nodes added through AddGas and an estimate for the moving crater gas. Negative
 * times mean gas has already leaked that many seconds. The screen only updates while a crater gas
 * exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class GasSensorLogic : MonoBehaviour
{
    private const float YELLOW_TIME = 2f;
    private const float ORANGE_TIME = -10f;
    private const float RED_TIME = -30f;
    public const float SCAN_RADIUS = 2f;

    public SpriteRenderer ScreenSprite;
    public List<GasNodeLogic> DetectedGasNodes = new List<GasNodeLogic>();

    /// <summary>
    /// Only ever lowered, never raised.
    /// </summary>
    private float shortestGasTime_ = float.MaxValue;

    private void Awake()
    {
    }

    private void Update()
    {
        foreach (var gasNode in DetectedGasNodes) {

            if (shortestGasTime_ > gasNode.LeakTimeRemaining)
            {
                shortestGasTime_ = gasNode.LeakTimeRemaining;
            }
        }

        if (DisasterController.Instance.CraterGas != null)
        {
            float timeRemaining = float.MaxValue;
            float combinedRadius = DisasterController.Instance.CraterGas.Radius + SCAN_RADIUS;
            float combinedRadiusSqr = combinedRadius * combinedRadius;

            var gasPos = new Vector2(DisasterController.Instance.CraterGas.transform.position.x, DisasterController.Instance.CraterGas.transform.position.y);
            var detectorPos = new Vector2(this.transform.position.x, this.transform.position.y);
            var detectorToGas = (detectorPos - gasPos);

            // Check if overlapping
            if (detectorToGas.sqrMagnitude <= combinedRadiusSqr)
            {
                timeRemaining = DisasterController.Instance.CraterGas.LeakTimeRemaining;
            }
            else
            {
                // Dist to segment passing through gas position and parallel to travel direction
                float projLength = Vector2.Dot(Vector2.up, detectorToGas);
                // Removing the vertical offset gives the detector's x on the horizontal line
                // through the gas.
                Vector2 segmentPoint = projLength * Vector2.up;
                Vector2 parallelPoint = detectorPos - segmentPoint;

                // http://mathworld.wolfram.com/Circle-LineIntersection.html
                Vector2 intersection = parallelPoint - Vector2.right * Mathf.Sqrt((combinedRadiusSqr - (projLength * projLength)));
                // Adds the gas's travel time to the point left of the detector on that line at
                // combined-radius distance: gas at x 0, combined radius 5, detector at (10, 3)
                // gives x 6 and LeakTimeRemaining + 6 / TravelSpeed. A vertical offset beyond the
                // radius makes the root NaN, and the comparison below keeps the old minimum.
                timeRemaining = DisasterController.Instance.CraterGas.LeakTimeRemaining + ((intersection.x  - DisasterController.Instance.CraterGas.transform.position.x) / DisasterController.Instance.CraterGas.TravelSpeed);
            }

            if (shortestGasTime_ > timeRemaining)
            {
                shortestGasTime_ = timeRemaining;
            }

            // Checked from most to least severe: -35 shows Deadly, -15 Danger, 1 Warning, above 2
            // Safe.
            if (shortestGasTime_ <= RED_TIME)
            {
                ScreenSprite.color = MainLevelScript.Instance.GasSensorFlagColors.Deadly;
            }
            else if (shortestGasTime_ <= ORANGE_TIME)
            {
                ScreenSprite.color = MainLevelScript.Instance.GasSensorFlagColors.Danger;
            }
            else if (shortestGasTime_ <= YELLOW_TIME)
            {
                ScreenSprite.color = MainLevelScript.Instance.GasSensorFlagColors.Warning;
            }
            else
            {
                ScreenSprite.color = MainLevelScript.Instance.GasSensorFlagColors.Safe;
            }
        }
    }

    public void AddGas(GasNodeLogic gasNode)
    {
        DetectedGasNodes.Add(gasNode);
    }
}

/*
 * Attaches an inspection label to a building through a WorldUIFollower and shows 100 minus the
 * building's integrity. Initialize wires the follower, links building and circle both ways, then
 * refreshes the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class InspectionCircleScript : MonoBehaviour
{
    public Text             InspectionText;
    public BuildingLogic    TargetBuilding;
    private WorldUIFollower follower_;

    public void Initialize(BuildingLogic target)
    {
        if(follower_ == null)
        {
            follower_ = GetComponent<WorldUIFollower>();
        }

        follower_.TargetTransform = target.transform;

        // A per-name entry overrides the offset; otherwise the label sits at the top-left of the
        // building's radius, e.g. radius 2 gives offset plus (-2, 2, 0).
        follower_.WorldOffset = BuildingUIOffsetData.Instance.OffsetDictionary.ContainsKey(target.name)
                               ? BuildingUIOffsetData.Instance.OffsetDictionary[target.name].InspectionCircleOffset
                               : target.RadiusOffset.Offset + new Vector3(-target.RadiusOffset.Radius, target.RadiusOffset.Radius, 0.0f);

        follower_.CameraUI = MainLevelScript.Instance.CameraControl.CameraUI;
        follower_.Initialize();
        // TargetBuilding must be set before SetIntegrity reads it.
        TargetBuilding = target;
        target.InspectionCircle = this;
        SetIntegrity();
    }

    public void SetIntegrity()
    {
        InspectionText.text = string.Empty + (100.0f - TargetBuilding.Integrity);
    }
}

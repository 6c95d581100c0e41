/*
 * Places a semi-transparent target circle over either a building or a community center. Each
 * Initialize overload stores the target and links the target back to this circle. It then points
 * the WorldUIFollower at the target's transform and offset and sets alpha to 0.65. Components are
 * fetched on the first Initialize, so SetAlpha must not run before one.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingTargetScript : MonoBehaviour
{
    public BuildingLogic TargetBuilding;
    public CommunityCenterLogic TargetCC;

    private Image image_;
    private WorldUIFollower uiFollower_;

    private void Awake()
    {
    }

    public void SetAlpha(float alpha)
    {
        var oldColor = image_.color;
        oldColor.a = alpha;
        image_.color = oldColor;
    }

    public void Initialize(BuildingLogic targetBuilding)
    {
        TargetBuilding = targetBuilding;
        TargetBuilding.BuildingTargetCircle = this;

        // The null checks let Initialize run again for a new target without fetching the
        // components again.
        if (uiFollower_ == null) uiFollower_ = GetComponent<WorldUIFollower>();
        if (image_ == null) image_ = GetComponent<Image>();

        uiFollower_.CameraUI = MainLevelScript.Instance.CameraControl.CameraUI;
        uiFollower_.TargetTransform = TargetBuilding.transform;
        uiFollower_.WorldOffset = TargetBuilding.RadiusOffset.Offset;
        uiFollower_.Initialize();
        SetAlpha(0.65f);
    }

    public void Initialize(CommunityCenterLogic targetCC)
    {
        TargetCC = targetCC;
        TargetCC.BuildingTargetCircle = this;

        if (uiFollower_ == null) uiFollower_ = GetComponent<WorldUIFollower>();
        if (image_ == null) image_ = GetComponent<Image>();

        uiFollower_.CameraUI = MainLevelScript.Instance.CameraControl.CameraUI;
        uiFollower_.TargetTransform = TargetCC.transform;
        uiFollower_.WorldOffset = TargetCC.Offset;
        uiFollower_.Initialize();
        SetAlpha(0.65f);
    }

}

/*
 * Drag-and-drop tools from a toolbar. Pressing a tool shows its image on a cursor that follows the
 * mouse, and fetches callbacks from MainLevelScript keyed by the tool's ReleaseEvent string. One
 * callback runs at drag start, a point scan runs each held frame with the mouse position, and one
 * runs on release. A left-button release anywhere runs the release callback and returns the
 * toolkit to idle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ToolkitScript : MonoBehaviour {

    #region Param
    [System.Serializable]
    public class ToolParam
    {
        public string ReleaseEvent;
        public Image DragImage;
        public DragAndDropScript DragAndDrop;

        [HideInInspector]
        public ToolkitScript Toolkit;

        public void OnDragEvent()
        {
            // A tool with no event key does nothing when pressed.
            if (string.IsNullOrEmpty(ReleaseEvent))
                return;

            Toolkit.DragCursor.sprite = DragImage.sprite;
            Toolkit.IsHold = true;
            // The drag-start callback runs before the release and scan callbacks are stored, and
            // all three come from the same key.
            MainLevelScript.Instance.GetOnDragEvent(ReleaseEvent)();
            Toolkit.SetReleaseEvent(ReleaseEvent);
            Toolkit.SetPointScan(ReleaseEvent);

            GameData.ImageAutoRescale(Toolkit.DragCursor, 0.6f);
        }
    }
    #endregion

    #region Variables

    // On project launch
    public Image DragCursor;
    public SpriteRenderer GhostObject;
    public GameObject GhostRoad;
    public StairsLogic GhostStair;
    public List<ToolParam> ToolList = new List<ToolParam>();
    public Camera CameraUI;

    // Runtime Variable
    [HideInInspector]
    public bool IsHold = false;

    private OddityDelegate.VoidFn onReleaseEvent_ = OddityDelegate.EmptyVoidFn;
    /// <summary>
    /// Both callbacks default to empty functions, so Update can call them when no drag is in
    /// progress.
    /// </summary>
    public OddityDelegate.PointScanFn ptScanFn_ = OddityDelegate.EmptyPointScanFn;
    #endregion

    private void Awake()
    {
        foreach (var item in ToolList)
        {
            // Links each tool's press to its handler and gives it the back-reference OnDragEvent
            // uses; a ToolParam added after Awake is not wired.
            item.DragAndDrop.OnDownEvent = item.OnDragEvent;
            item.Toolkit = this;
        }
    }

    private void Update()
    {
        if (IsHold)
        {
            Vector3 pos = CameraUI.ScreenToWorldPoint(Input.mousePosition);
            // Keeps the cursor's own depth, so only x and y follow the mouse through CameraUI.
            pos.z = DragCursor.transform.position.z;
            DragCursor.transform.position = pos;
            // Receives raw screen coordinates, not the converted position.
            ptScanFn_(Input.mousePosition);
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (onReleaseEvent_ != null)
            {
                // Runs before the ghost objects are hidden, so the callback still sees them
                // active.
                onReleaseEvent_();
            }
            DragCursor.sprite = GameData.Instance.EmptyTexture;
            IsHold = false;
            // Resetting to empty functions makes a later release with nothing held a no-op.
            onReleaseEvent_ = OddityDelegate.EmptyVoidFn;
            ptScanFn_ = OddityDelegate.EmptyPointScanFn;
            GhostRoad.SetActive(false);
            GhostObject.gameObject.SetActive(false);
        }
    }

    public void SetReleaseEvent(string eventKey)
    {
        onReleaseEvent_ = MainLevelScript.Instance.GetReleaseEvent(eventKey);
    }

    public void SetPointScan(string eventKey)
    {
        ptScanFn_ = MainLevelScript.Instance.GetPointScanEvent(eventKey);
    }
}

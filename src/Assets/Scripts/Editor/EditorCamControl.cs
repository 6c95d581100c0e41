/*
 * Pans the camera by dragging. A pointer press on this object starts the drag. Each Update then
 * moves MainCamTransform by the world-space distance the pointer travelled since the last frame,
 * clamped to MinClamp and MaxClamp, until the left mouse button is released.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorCamControl : MonoBehaviour, IPointerDownHandler
{
    public Transform MainCamTransform;
    public Vector3 MinClamp;
    public Vector3 MaxClamp;
    public Sprite BackgroundRatio;

    private bool isHold_;
    private Vector3 anchor_;
    private Vector3 oldPos_;

    private void Awake()
    {
        // The X limits assume the background is as tall as the view, and each half-width is aspect
        // × orthographicSize. For example, a 2:1 sprite with size 5 and aspect 1.5 gives 10 − 7.5
        // = 2.5, so x stays within ±2.5.
        float backgroundXHalf = BackgroundRatio.rect.width / BackgroundRatio.rect.height * Camera.main.orthographicSize;
        float camXHalf = Camera.main.aspect * Camera.main.orthographicSize;
        float limit = backgroundXHalf - camXHalf;
        MinClamp.x = -limit;
        MaxClamp.x = limit;
    }

    private void Update()
    {
        if (isHold_)
        {
            Vector3 diff = anchor_ - Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3 nextPos = oldPos_ + diff;
            nextPos.x = Mathf.Clamp(nextPos.x, MinClamp.x, MaxClamp.x);
            nextPos.y = Mathf.Clamp(nextPos.y, MinClamp.y, MaxClamp.y);
            MainCamTransform.transform.position = nextPos;

            // Sampled again after the move, so the next frame's difference counts only new pointer
            // motion.
            anchor_ = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            oldPos_ = MainCamTransform.transform.position;
        }
        if (Input.GetMouseButtonUp(0))
        {
            isHold_ = false;
        }
    }

    #region IPointerDownHandler implementation

    public void OnPointerDown(PointerEventData eventData)
    {
        isHold_ = true;
        anchor_ = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        oldPos_ = MainCamTransform.position;
    }

    #endregion
}

// Replacement for the third-party SwipeControlUnityUI asset, written from the game's calls; not the asset's code.
// A horizontal swipe control over MaxValue + 1 pages: dragging with the mouse moves currentValue.x, releasing snaps it
// to the nearest page, and smoothValue eases toward currentValue every frame (the caller may also set smoothValue).
using UnityEngine;

public class SwipeControlUnityUI : MonoBehaviour
{
    private int StartValue = 0;
    public int MaxValue = 0;
    private float PixelsPerUnit = 300f;
    private float SmoothSpeed = 10f;

    public Vector2 smoothValue;
    public Vector2 currentValue;

    private bool dragging_;
    private float lastMouseX_;

    public void Setup()
    {
        currentValue = new Vector2(StartValue, 0f);
        smoothValue = currentValue;
        dragging_ = false;
    }

    private void Update()
    {
        int max = MaxValue < 0 ? 0 : MaxValue;
        if (Input.GetMouseButtonDown(0))
        {
            dragging_ = true;
            lastMouseX_ = Input.mousePosition.x;
        }
        if (dragging_)
        {
            // Dragging left brings the next page in, so the value grows as the pointer moves left.
            float mouseX = Input.mousePosition.x;
            float pixels = PixelsPerUnit > 0f ? PixelsPerUnit : 1f;
            currentValue.x = Mathf.Clamp(currentValue.x - (mouseX - lastMouseX_) / pixels, 0f, max);
            lastMouseX_ = mouseX;
        }
        if (dragging_ && Input.GetMouseButtonUp(0))
        {
            dragging_ = false;
            currentValue.x = Mathf.Clamp(Mathf.RoundToInt(currentValue.x), 0, max);
        }

        Vector2 delta = currentValue - smoothValue;
        if (Mathf.Abs(delta.x) < 0.001f && Mathf.Abs(delta.y) < 0.001f)
        {
            smoothValue = currentValue;
        }
        else
        {
            smoothValue = smoothValue + delta * Mathf.Clamp01(Time.unscaledDeltaTime * SmoothSpeed);
        }
    }
}

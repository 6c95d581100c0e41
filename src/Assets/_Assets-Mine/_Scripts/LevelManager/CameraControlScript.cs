/*
 * Each LateUpdate sets the position to an anchor, taken from the start position, plus a shake
 * offset. While IsEnabled is set, dragging moves only the anchor's x, clamped so the view stays
 * over the background.
 */
using UnityEngine;

//The level's main camera: pans over the background in explore mode and shakes
public class CameraControlScript : MonoBehaviour
{
    public Camera CameraUI;
    public SpriteRenderer BackgroundRatio;
    public bool IsEnabled = false;

    private Camera camera_;
    private Vector3 anchor_;
    private Vector3 prevMouse_;
    private float shakeMagnitude_ = 0.0f;
    private float shakeTime_ = 0.0f;

    void Awake()
    {
        camera_ = GetComponent<Camera>();
        anchor_ = transform.position;
    }

    public void ShakeCam(float magnitude, float duration)
    {
        shakeMagnitude_ = magnitude;
        shakeTime_ = duration;
    }

    void LateUpdate()
    {
        if (IsEnabled)
        {
            Pan();
        }

        Vector3 pos = anchor_;
        if (shakeTime_ > 0.0f)
        {
            shakeTime_ -= Time.deltaTime;
            // A random x-y offset within the magnitude, drawn anew each frame until the shake time
            // runs out.
            pos += (Vector3)(Random.insideUnitCircle * shakeMagnitude_);
        }
        transform.position = pos;
    }

    //drag to pan, kept over the background
    private void Pan()
    {
        if (Input.GetMouseButtonDown(0))
        {
            prevMouse_ = Input.mousePosition;
        }
        if (!Input.GetMouseButton(0))
        {
            return;
        }

        // Dragging right gives a negative delta, so the camera moves left and the scene follows
        // the pointer.
        Vector3 delta = camera_.ScreenToWorldPoint(prevMouse_) - camera_.ScreenToWorldPoint(Input.mousePosition);
        prevMouse_ = Input.mousePosition;

        Rect rect = BackgroundRatio.sprite.rect;
        // Sprite 2000×1000 (ratio 2), aspect 1.5, size 5: maxX = (2 - 1.5) × 5 = 2.5.
        float maxX = Mathf.Max(0.0f, (rect.width / rect.height - camera_.aspect) * camera_.orthographicSize);
        anchor_.x = Mathf.Clamp(anchor_.x + delta.x, -maxX, maxX);
    }
}

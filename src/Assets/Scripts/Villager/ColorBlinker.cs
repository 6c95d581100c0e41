/*
 * While blinking, alpha is the base alpha times |cos(time × BlinkSpeed)|. SetBlinking restarts the
 * clock and restores the base colour.
 */
using UnityEngine;

//Blinks a SpriteRenderer between its colour and transparent
public class ColorBlinker : MonoBehaviour
{
    public Color DefaultColor = Color.white;
    public float BlinkSpeed = 6.0f;

    private SpriteRenderer renderer_;
    private Color color_;
    private bool isBlinking_ = false;
    private float timeElapse_ = 0.0f;

    void Awake()
    {
        renderer_ = GetComponent<SpriteRenderer>();
        // The base colour starts as DefaultColor, not the renderer's own colour.
        color_ = DefaultColor;
    }

    public void SetColor(Color color)
    {
        color_ = color;
        renderer_.color = color;
    }

    public void SetBlinking(bool blinking)
    {
        isBlinking_ = blinking;
        timeElapse_ = 0.0f;
        renderer_.color = color_;
    }

    void Update()
    {
        if (!isBlinking_)
        {
            return;
        }

        timeElapse_ += Time.deltaTime;
        Color color = color_;
        // With BlinkSpeed 6 the alpha falls to zero and rises back every π/6 seconds, about 0.52
        // s.
        color.a = color_.a * Mathf.Abs(Mathf.Cos(timeElapse_ * BlinkSpeed));
        renderer_.color = color;
    }
}

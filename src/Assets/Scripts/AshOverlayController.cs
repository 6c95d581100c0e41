/*
 * Drives an ash weather overlay: SetAlpha fades the overlay sprite toward a capped opacity, and
 * SetDensity scales the emission rate of three particle systems by one normalized density value.
 */
using UnityEngine;

public class AshOverlayController : MonoBehaviour
{
    private const float MAX_DENSITY = 10.0f;
    private const float MAX_ASHFALL_EMISSION = 60.0f;
    private const float MAX_RAINCLOUD_EMISSION = 60.0f;
    private const float MAX_BLACKCLOUD_EMISSION = 60.0f;
    private const float DENSITY_TIME = 10.0f;
    /// <summary>
    /// An alpha input of 1 maps to 195 of 255, so the overlay never becomes fully opaque.
    /// </summary>
    private const float ALPHA_CAP = 195.0f / 255.0f;

    public SpriteRenderer       OverlayTexture;
    public ParticleSystem       AshfallParticle;
    public ParticleSystem       RainCloudParticle;
    public ParticleSystem       BlackCloudParticle;

    private float               timeElapse_ = 0.0f;
    private float               prevX_;
    private float               overlayTime_ = DENSITY_TIME;

    void OnEnable()
    {
        timeElapse_ = 0.0f;
    }

    public void Initialize(float density)
    {
        // Higher density shortens the overlay time, e.g. density 2 gives 10 / 2 = 5; a density of
        // zero gives infinity under float division.
        overlayTime_ = DENSITY_TIME / density;
    }

    public void SetAlpha(float alpha)
    {
        Color color = OverlayTexture.color;
        color.a = Mathf.Clamp01(alpha) * ALPHA_CAP;
        OverlayTexture.color = color;
    }

    public void SetDensity(float density)
    {
        // Density is normalized against MAX_DENSITY and clamped, e.g. 5 gives 0.5 and so 30
        // particles per second for each system, while 20 still caps at 1.
        float DrawDensity = Mathf.Clamp01(density / MAX_DENSITY);
        // The module is a struct that acts as a handle, so assigning rateOverTime through this
        // local copy changes the particle system itself.
        ParticleSystem.EmissionModule emission;

        emission = AshfallParticle.emission;
        emission.rateOverTime = DrawDensity * MAX_ASHFALL_EMISSION;

        emission = RainCloudParticle.emission;
        emission.rateOverTime = DrawDensity * MAX_RAINCLOUD_EMISSION;

        emission = BlackCloudParticle.emission;
        emission.rateOverTime = DrawDensity * MAX_BLACKCLOUD_EMISSION;
    }
}

/*
 * Scales a rain particle system's emission rate in proportion to a density value.
 */
using UnityEngine;

public class RainOverlayController : MonoBehaviour
{
    private const float MAX_DENSITY = 10;
    private const float MIN_EMISSION = 16;
    private const float MAX_EMISSION = 128;

    ParticleSystem particleSystem_;

    void Awake()
    {
        particleSystem_ = GetComponent<ParticleSystem>();
    }

    public void SetDensity(float density)
    {
        // A density of 5 against MAX_DENSITY 10 gives 0.5, so 64 particles per second; 10 and
        // above cap at 128.
        float normalized = Mathf.Clamp01(density / MAX_DENSITY);
        var emission = particleSystem_.emission;
        emission.rateOverTime = MAX_EMISSION * normalized;
    }
}

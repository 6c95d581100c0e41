/*
 * Pauses and resumes the game by setting Time.timeScale to zero and later restoring the saved
 * scale, with ParticleTimeScale following as 0 or 1.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    public static TimeManager Instance;

    public bool IsPause = false;
    public float ParticleTimeScale = 1.0f;

    private float oldTimeScale_;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        oldTimeScale_ = Time.timeScale;
    }

    public void SetPause(bool pause)
    {
        // Saves only when first pausing, so a repeated pause call cannot overwrite the saved scale
        // with zero.
        if (pause && !IsPause)
        {
            oldTimeScale_ = Time.timeScale;
        }
        IsPause = pause;
        if (pause)
        {
            ParticleTimeScale = 0.0f;
            Time.timeScale = 0.0f;
        }
        else
        {
            Time.timeScale = oldTimeScale_;
            ParticleTimeScale = 1.0f;
        }
    }
}

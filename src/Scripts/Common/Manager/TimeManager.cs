using UnityEngine;

public class TimeManager : MonoBehaviour
{
    public static TimeManager Instance;

    public bool IsPause = false;
    public float ParticleTimeScale = 1.0f;

    private float oldTimeScale_ = Time.timeScale;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void SetPause(bool pause)
    {
        IsPause = pause;
        if (pause)
        {
            ParticleTimeScale = 0.0f;
            oldTimeScale_ = Time.timeScale;
            Time.timeScale = 0.0f;
        }
        else
        {
            Time.timeScale = oldTimeScale_;
            ParticleTimeScale = 1.0f;
        }
    }
}

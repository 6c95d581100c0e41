/*
 * Keeps the last-awakened instance as a static singleton, fills the object pool with 20 dust
 * objects on start, and spawns pooled dust on request. It also provides a short hit-pause: Sleep
 * sets Time.timeScale to 0, and Update counts the pause down in unscaled time before setting the
 * scale back to 1.
 */
using UnityEngine;

public class SpecialEffectManager : MonoBehaviour
{
    public static SpecialEffectManager Instance;

    public GameObject DustPrefab;

    private bool isSleep_ = false;

    private float timeElapse_ = 0.0f;

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        if (DustPrefab != null)
        {
            ObjectPool.Instance.CreateObjectList(DustPrefab, 20);
        }
        else
        {
            Debug.LogError("Dust Prefab is missing");
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (!isSleep_)
        {
            return;
        }

        Time.timeScale = 0.0f;
        // Unscaled time keeps advancing while timeScale is 0. With duration 0.03,
        // ParticleTimeScale 1 and about 0.0167 s per frame, the pause ends on the second frame.
        timeElapse_ -= Time.unscaledDeltaTime * GameManager.Instance.ParticleTimeScale;
        if (timeElapse_ <= 0.0f)
        {
            isSleep_ = false;
            Time.timeScale = 1.0f;
        }
    }

    public void Sleep(float duration = 0.03f)
    {
        timeElapse_ = duration;
        Time.timeScale = 0.0f;
        isSleep_ = true;
    }

    /// <summary>
    /// dust goes here
    /// </summary>
    /// <param name="pos"></param>
    public void EmitDust(Vector3 pos)
    {
        if (DustPrefab != null)
        {
            ObjectPool.Instance.CreateObject(DustPrefab, pos, DustPrefab.transform.rotation);
        }
    }
}

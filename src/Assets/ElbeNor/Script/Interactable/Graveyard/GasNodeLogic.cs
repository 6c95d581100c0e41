/*
 * Runs a gas vent that counts up to its leak time, then turns on its particles and sound and, for
 * its lifetime, has the level check gas exposure every frame before removing itself. Initialize
 * reads timings, radius, damage and an X/Y position from JSON and sizes both particle systems.
 * Timers advance only in the Game state.
 */
using UnityEngine;

public class GasNodeLogic : MonoBehaviour
{
    public ParticleSystem UpperGas;
    public ParticleSystem RadiusGas;

    protected float timeElapse_ = 0.0f;
    protected bool isExpired_ = false;

    protected float radius_ = 2;
    protected float dot_ = 10;
    protected float lifetime_ = 10;
    protected float leakTime_ = 10;

    public float DamageOverTime { get { return dot_; } }
    public float Radius { get { return radius_; } }
    /// <summary>
    /// Turns true once elapsed time reaches the leak time, so with LeakTime 10 the gas starts at 10
    /// seconds.
    /// </summary>
    public bool IsActive { get { return timeElapse_ >= leakTime_; } }
    /// <summary>
    /// Goes negative after the gas starts; the gas sensor reads this to grade how long it has been
    /// leaking.
    /// </summary>
    public float LeakTimeRemaining { get { return leakTime_ - timeElapse_; } }

    public virtual void Initialize(JSONObject data)
    {
        isExpired_ = false;
        lifetime_ = data["Lifetime"].f;
        leakTime_ = data["LeakTime"].f;
        radius_ = data["Radius"].f;
        dot_ = data["DOT"].f;
        JSONObject pos = data["Position"];

        Vector3 position = new Vector3(pos["X"].f, pos["Y"].f, 0);
        transform.position = position;

        var upperMain = UpperGas.main;
        upperMain.duration = lifetime_;

        var radiusMain = RadiusGas.main;
        radiusMain.duration = lifetime_;

        var shape = RadiusGas.shape;
        shape.radius = radius_;
    }

    protected virtual void Awake()
    {
        var shape = RadiusGas.shape;
        shape.radius = radius_;
    }

    void Update()
    {
        if (MainLevelScript.Instance.CurrentState != 
            MainLevelScript.GameState.Game)
            return;

        if (isExpired_)
            return;

        if (IsActive)
        {
            lifetime_ -= Time.deltaTime;
            timeElapse_ += Time.deltaTime;

            // Lifetime only counts down while active, so LeakTime 10 and Lifetime 10 expire about
            // 20 game seconds after start; damage is zeroed on expiry.
            if (lifetime_ <= 0)
            {
                isExpired_ = true;
                dot_ = 0;
                MainLevelScript.Instance.RemoveVillagerGas(this);
            }
            else
            {
                MainLevelScript.Instance.GasCheck(this);
            }
        }
        else
        {
            timeElapse_ += Time.deltaTime;

            if(IsActive)
            {
                // Checked before the activation below, so the sounds play on the first active
                // frame only.
                if(!UpperGas.gameObject.activeInHierarchy)
                {
                    SoundEmitter.Instance.PlaySound("Hazards/GasStart", 10);
                    SoundEmitter.Instance.PlayAmbient(
                        "SteamVent",
                        lifetime_,
                        0.3f, 0.3f
                    );
                }

                UpperGas.gameObject.SetActive(true);
                RadiusGas.gameObject.SetActive(true);
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (Camera.current != Camera.main)
            return;

        Gizmos.color = new Color(1.0f, 0.0f, 0.5f);
        Gizmos.DrawWireSphere(transform.position, radius_);
    }
}

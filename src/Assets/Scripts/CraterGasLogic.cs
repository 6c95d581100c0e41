/*
 * Moves a gas cloud in from the left. It starts just beyond x = -20 by its radius and drifts right
 * at TravelSpeed. When it reaches TravelDistance it expires and is removed from the villagers' gas
 * list. While it moves, MainLevelScript checks it against the villagers each frame. Before it
 * becomes active it only accumulates time.
 */
using UnityEngine;

public class CraterGasLogic : GasNodeLogic
{
    private float                       travelDist_;
    private float                       travelSpeed_;
    private ParticleSystem.MainModule   radiusMain_;

    public float TravelSpeed
    {
        get
        {
            return travelSpeed_;
        }
    }

    public override void Initialize(JSONObject data)
    {
        isExpired_ = false;
        travelDist_ = data["TravelDistance"].f;
        travelSpeed_ = data["TravelSpeed"].f;

        leakTime_ = data["StartTime"].f;
		radius_ = data["Radius"].f;
		dot_ = data["DOT"].f;

        // For TravelDistance 20 and radius 2 the start x is -22; at speed 3 the 42 units take 14
        // seconds, which becomes the particle duration.
        Vector3 pos = new Vector3(-20.0f - radius_, data["PositionY"].f, -5.0f);
        transform.position = pos;

        radiusMain_ = RadiusGas.main;
        radiusMain_.duration = (travelDist_ - pos.x) / travelSpeed_;

        ParticleSystem.ShapeModule shapeMod = RadiusGas.shape;
        shapeMod.radius = radius_;

        ParticleSystem.EmissionModule emitMod = RadiusGas.emission;
        ParticleSystem.MinMaxCurve emitCurve = emitMod.rateOverTime;

        // Emission scales with size: 8 particles per second per unit of radius.
        emitCurve.constant = 8.0f * radius_;
        emitMod.rateOverTime = emitCurve;
    }

    // Update is called once per frame
    void Update()
    {
        if(MainLevelScript.Instance.CurrentState != MainLevelScript.GameState.Game)
        {
            return;
        }

        if(isExpired_)
        {
            return;
        }
        if(IsActive)
        {
            Vector3 pos = transform.position;
            pos.x += travelSpeed_ * Time.deltaTime;
            transform.position = pos;

            if(transform.position.x >= travelDist_)
            {
                isExpired_ = true;
                MainLevelScript.Instance.RemoveVillagerGas(this);
            }  

            MainLevelScript.Instance.GasCheck(this);
            return;
        }
        else
        {
            // This block is reached only when IsActive was false above; the ambient sound plays
            // once, on a frame where the particles are not yet active.
            timeElapse_ += Time.deltaTime;
        }

        if(IsActive)
        {
            if(!RadiusGas.gameObject.activeInHierarchy)
            {
                SoundEmitter.Instance.PlayAmbient("Gas", lifetime_, 0.5f, 0.5f);
            }

            RadiusGas.gameObject.SetActive(true);
        }

    }
}

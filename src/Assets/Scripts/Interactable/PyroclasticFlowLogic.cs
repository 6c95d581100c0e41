/*
 * Sweeps a pyroclastic flow rightward across the level once it starts, and reports whether an x
 * position falls inside its kill zone. Initialize must run first: it places the flow left of the
 * view and sizes the particle shape and the kill zone from the background sprite.
 */
using UnityEngine;

public class PyroclasticFlowLogic : MonoBehaviour
{
    public float KillZonePadding = 0.5f;
    public ParticleSystem Effects;

    private float killZone_;

    private float flowSpeed_;
    private bool isFlowing_ = false;
    public bool IsFlowing { get { return isFlowing_; } }

    public void Initialize(Sprite bgSprite)
    {
        float aspect = bgSprite.rect.width / bgSprite.rect.height;
        float cameraDim = Camera.main.orthographicSize * 2.0f;

        Vector3 position = new Vector3(
           cameraDim * -aspect,
           0f, -6.0f
        );
        transform.position = position;

        var shape = Effects.shape;
        shape.scale = new Vector3(
            cameraDim * aspect + 10.0f, 
            cameraDim, 
            0.0f
        );

        // Half the scaled width minus padding: with an orthographic size of 5 and an aspect of 2,
        // cameraDim is 10 and killZone_ is 10 - 0.5 = 9.5.
        killZone_ = cameraDim * aspect * 0.5f - KillZonePadding;
    }

    public void StartFlow(float flowSpeed = 1.0f)
    {
        SoundEmitter.Instance.PlaySound("Hazards/PyroflowStart", 10);

        isFlowing_ = true;
        flowSpeed_ = flowSpeed;
        Effects.gameObject.SetActive(true);
    }

    void Update()
    {
        if (isFlowing_)
        {
            Vector3 position = this.transform.position;
            position.x += flowSpeed_ * Time.deltaTime;
            this.transform.position = position;
        }
    }

    public bool PyroclasticScan(float posX)
    {
        // Any position at or left of the flow's x plus killZone_ is caught, so the zone moves
        // forward with the flow.
        return posX <= transform.position.x + killZone_;
    }
}

/*
 * Emits bursts from particle systems picked by array index, through a static Instance set in
 * Awake. Update fires ten particles from every listed system at the origin, first after about
 * three seconds and then about once a second.
 */
using UnityEngine;

public class ParticleFXPool : MonoBehaviour {

    public GameObject[] ParticleSystemList;

    public static ParticleFXPool Instance;

    void Awake()
    {
        Instance = this;
    }

    public void EmitParticle(int id, int amount, Vector3 pos, float scale, Quaternion rotation)
    {
        ParticleSystemList[id].transform.position = pos;
        ParticleSystemList[id].transform.rotation = rotation;
        var main = ParticleSystemList[id].GetComponent<ParticleSystem>().main;
        main.startSize = scale;
        ParticleSystemList[id].GetComponent<ParticleSystem>().Emit(amount);
    }

    float timeElapse_ = 3.0f;
    // Update is called once per frame
    void Update ()
    {
        timeElapse_ -= Time.deltaTime;
        if (timeElapse_ > 0.0f)
            return;

        // The timer resets to 1 rather than 3, so only the first burst waits three seconds.
        timeElapse_ = 1.0f;

        for (int i = 0; i < ParticleSystemList.Length; i++ )
        {
            EmitParticle(i, 10, Vector3.zero, 1.0f, Quaternion.identity);
        }
    }
}

/*
 * Gathers the ParticleSystems on the object's immediate children in Awake. Every frame it sets
 * each one's start lifetime to the constant Lifetime, so changes made at runtime apply to newly
 * emitted particles.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticlesController : MonoBehaviour {
  public float Lifetime = 1.0f;

  private List<ParticleSystem> particleList_ = new List<ParticleSystem>();

  // Use this for initialization
  void Awake () {
    for (int i = 0; i < transform.childCount; ++i) {
      ParticleSystem particle = 
          transform.GetChild(i).GetComponent<ParticleSystem>();
      if (particle != null) {
        particleList_.Add (particle);
      }
    }
  }
	
  // Update is called once per frame
  void Update () {
    for (int i = 0; i < particleList_.Count; ++i) {
      // The main module is a struct handle, and assigning a property through it writes to the
      // particle system.
      ParticleSystem.MainModule main = particleList_[i].main;
      main.startLifetime = new ParticleSystem.MinMaxCurve(Lifetime);
    }
  }
}

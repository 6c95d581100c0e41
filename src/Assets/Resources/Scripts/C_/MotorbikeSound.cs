/*
 * Switches a motorbike AudioSource between idle and moving clips and sets its volume to master
 * times sound volume every frame.
 */
using UnityEngine;

public class MotorbikeSound : MonoBehaviour {

	public AudioClip Idle;
	public AudioClip Move;
	private AudioSource audio_;

	// Use this for initialization
	void Awake () {
		audio_ = GetComponent<AudioSource> ();

	}
	
	// Update is called once per frame
	void Update () {
		audio_.volume = GameData.Instance.MasterVolume * GameData.Instance.SoundVolume;
	}

	void MotorbikeIdling () {
		// Returning early stops repeated calls from restarting the clip.
		if (audio_.clip == Idle) {
			return;
		}
		audio_.clip = Idle;
		audio_.Play ();
	}

	void MotorbikeMoving () {
		if (audio_.clip == Move) {
			return;
		}
		audio_.clip = Move;
		audio_.Play ();
	}
}

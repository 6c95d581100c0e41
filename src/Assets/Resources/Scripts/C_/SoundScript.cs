/*
 * Restarts its AudioSource from the beginning each time the object is enabled and keeps its volume
 * at MasterVolume times SoundVolume. After StopAudio it fades the sound out linearly over FadeTime
 * and then destroys itself.
 */
using UnityEngine;

public class SoundScript : MonoBehaviour {
	public float FadeTime;
	private bool isPlaying_;
	private float timeElapse_;
	private AudioSource audio_;
    private GameEntity entity_;

    void Awake () {
		isPlaying_ = true;
		audio_ = GetComponent<AudioSource> ();
        entity_ = GetComponent<GameEntity>();
	}

    void OnEnable () {
		isPlaying_ = true;
		timeElapse_ = 0;
		audio_.time = 0;
		audio_.Play ();
	}

	void Update () {
		if (!isPlaying_) {

            if (FadeTime <= 0)
            {
                ForceStopAudio();
            }

            timeElapse_ += Time.deltaTime;
            // With FadeTime 2, one second after StopAudio the volume is half the normal level.
            audio_.volume = (1 - Mathf.Clamp01(timeElapse_ / FadeTime))
                * GameData.Instance.SoundVolume
                * GameData.Instance.MasterVolume;
			if (timeElapse_ >= FadeTime) {
				ForceStopAudio ();
			}
		} else {
			audio_.volume = GameData.Instance.MasterVolume
				* GameData.Instance.SoundVolume;
		}

		// A sound that ends on its own is also untracked and destroyed.
		if(!audio_.isPlaying) {
			SoundEmitter.Instance.RemoveSound (gameObject);
			GameManager.Instance.DeferredDestroy (gameObject);
		}
	}

	public void ForceStopAudio () {
		StopAudio ();
		audio_.Stop ();
		SoundEmitter.Instance.RemoveSound (gameObject);
		GameManager.Instance.DeferredDestroy (gameObject);
	}

	public void StopAudio () {
		isPlaying_ = false;
	}
}

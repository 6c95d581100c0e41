/*
 * Plays an ambient AudioSource through a three-state machine that fades in, holds at master times
 * ambient volume, then fades out and destroys the object. Update ticks the machine with unscaled
 * time. When Duration is non-negative, Update also forces FadeOut once that time has passed. Both
 * fades read one timer inside FadeParam, which each fade restarts on entry.
 */
using UnityEngine;

public class AmbientScript : MonoBehaviour {
    /// <summary>
    /// Seconds before the fade-out starts, counted from the first Update; any negative value turns
    /// the countdown off.
    /// </summary>
    public float Duration = -1;
    public bool Restart = true;

    private enum State {
        FadeIn,
        Loop,
        FadeOut,
        TOTAL,
    }

    [System.Serializable]
    public class FadeParam {
        public float FadeInDuration = 0;
        public float FadeOutDuration = 0;
        private float currDuration_ = 0;

        public float FadeInVolume {
            get {
                // Share of the fade-in done, clamped to 0..1, and a duration of zero or less
                // counts as finished; e.g. FadeInDuration 2 after 0.5 s gives 0.25.
                return (FadeInDuration <= 0) ? 1 : Mathf.Clamp01(currDuration_ / FadeInDuration);
            }
        }

        public float FadeOutVolume {
            get {
                return (FadeOutDuration <= 0) ? 1 : Mathf.Clamp01(currDuration_ / FadeOutDuration);
            }
        }

        public void SetFadeInOut(bool fadeIn) {
            // The flag is not read; both fades restart the same timer.
            currDuration_ = 0;
        }

        public void Update() {
            currDuration_ += Time.unscaledDeltaTime;
        }
    }

    public  FadeParam FadeProperty;

    #region Hidden
    private AudioSource audio_;
    private OddityFSM fsm_;
    private float currDuration_ = 0;
    #endregion

    // Use this for initialization
    void Awake () {
        audio_ = GetComponent<AudioSource>();

        fsm_ = new OddityFSM((int)State.FadeIn, (int)State.TOTAL);
        fsm_[(int)State.FadeIn].OnEnter = FadeInOnEnter;
        fsm_[(int)State.FadeIn].OnUpdate = FadeInOnUpdate;
        fsm_[(int)State.FadeIn].OnExit = FadeInOnExit;
        fsm_[(int)State.Loop].OnEnter = LoopOnEnter;
        fsm_[(int)State.Loop].OnUpdate = LoopOnUpdate;
        fsm_[(int)State.Loop].OnExit = LoopOnExit;
        fsm_[(int)State.FadeOut].OnEnter = FadeOutOnEnter;
        fsm_[(int)State.FadeOut].OnUpdate = FadeOutOnUpdate;
        fsm_[(int)State.FadeOut].OnExit = FadeOutOnExit;
	}

    void OnEnable()
    {
        if(Restart)
        {
            // Awake has already set audio_ by this point, since it runs before OnEnable.
            audio_.timeSamples = 0;
        }
    }
	
	// Update is called once per frame
	void Update () {
        fsm_.Update(Time.unscaledDeltaTime);

        //Ignore count down if FadingOut
        if (fsm_.CurrentState == (int)State.FadeOut)
        {
            return;
        }

        if (Duration >= 0)
        {
            currDuration_ += Time.unscaledDeltaTime;

            if (currDuration_ >= Duration)
            {
                fsm_.ChangeState((int)State.FadeOut);
            }
        }
	}

    void FadeInOnEnter(float dt) {
        FadeProperty.SetFadeInOut(true);
    }

    void FadeInOnUpdate(float dt) {
        // Volume is set before the timer advances, so the first frame is silent; at fraction 1 the
        // state moves to Loop.
        audio_.volume = GameData.Instance.MasterVolume
            * GameData.Instance.AmbientVolume
            * FadeProperty.FadeInVolume;

        FadeProperty.Update();
        if(FadeProperty.FadeInVolume >= 1) {
            fsm_.ChangeState((int)State.Loop);
        }
    }

    void FadeInOnExit(float dt) {

    }

    void LoopOnEnter(float dt) {

    }

    void LoopOnUpdate(float dt) {
        audio_.volume = GameData.Instance.MasterVolume
            * GameData.Instance.AmbientVolume;
    }

    void LoopOnExit(float dt) {

    }

    void FadeOutOnEnter(float dt) {
        FadeProperty.SetFadeInOut(false);
    }

    void FadeOutOnUpdate(float dt) {
        FadeProperty.Update();

        // The timer advances first, so volume falls toward zero; e.g. FadeOutDuration 2 after 1.5
        // s gives 25%.
        audio_.volume = GameData.Instance.MasterVolume
            * GameData.Instance.AmbientVolume
            * (1 - FadeProperty.FadeOutVolume);

        if (FadeProperty.FadeOutVolume >= 1) {
            // Once fully faded, the object leaves SoundEmitter and GameManager destroys it.
            SoundEmitter.Instance.RemoveAmbient(gameObject);
            GameManager.Instance.DeferredDestroy(gameObject);
        }
    }


    void FadeOutOnExit(float dt) {
        
    }
}

using UnityEngine;

public class SceneTransition : MonoBehaviour
{
    //state machine part
    #region state machine part
    private enum SceneTransitState
    {
        Transit,
        Cover,
        Uncover,
        TOTAL
    }

    //sprite to show "NOW LOADING.."
    public SpriteRenderer LoadingSprite;

    private OddityFSM fsm_;

    //transition's status
    public bool IsLoading { get { return fsm_.CurrentState == (int)SceneTransitState.Cover; } }
    public bool Inactive { get { return fsm_.CurrentState == (int)SceneTransitState.Uncover; } }
    /// <summary>
    /// Both directions share the Transit state, so isCovered_ tells them apart: false while sliding
    /// in, true while sliding out.
    /// </summary>
    public bool TransitToCover { get { return fsm_.CurrentState == (int)SceneTransitState.Transit && isCovered_ == false; } }
    public bool TransitToUncover { get { return fsm_.CurrentState == (int)SceneTransitState.Transit && isCovered_ == true; } }
    #endregion

    public Vector3 OutPos = new Vector3(0.0f, 10.8f, 0.0f);  //the position when transition is outside of the screen
    public float TransitionTime = 1.0f;              //total transition time

    //the transition is actually done in one cycle: from OutPos -> NowLoading -> OutPos
    private bool isCovered_;                         //indicate if the transition is now in the middle of NowLoading
    private float timeElapse_ = 0.0f;                  //the current time in transition
    private float alpha_ = 0.0f;

    /// <summary>
    /// Initialize the whole FSM
    /// </summary>
    private void InitializeFSM()
    {
        // The machine starts in Uncover, so Inactive is true until StartTransition is called.
        fsm_ = new OddityFSM((int)SceneTransitState.Uncover, (int)SceneTransitState.TOTAL);

        OddityFSM.FiniteState state;

        state = new OddityFSM.FiniteState();
        state.OnEnter = TransitOnEnter;
        state.OnUpdate = TransitOnUpdate;
        state.OnExit = TransitOnExit;
        fsm_[(int)SceneTransitState.Transit] = state;

        state = new OddityFSM.FiniteState();
        state.OnEnter = CoverOnEnter;
        state.OnUpdate = CoverOnUpdate;
        state.OnExit = CoverOnExit;
        fsm_[(int)SceneTransitState.Cover] = state;

        state = new OddityFSM.FiniteState();
        state.OnEnter = UncoverOnEnter;
        state.OnUpdate = UncoverOnUpdate;
        state.OnExit = UncoverOnExit;
        fsm_[(int)SceneTransitState.Uncover] = state;
    }

    #region transit state
    private void TransitOnEnter(float dt)
    {
        //reset timer
        timeElapse_ = 0.0f;
        // Zeroing alpha hides the loading sprite in both slide directions; only Cover makes it
        // visible again.
        alpha_ = 0.0f;

        if (!LoadingSprite)
        {
            return;
        }

        LoadingSprite.color = new Color(1.0f, 1.0f, 1.0f, alpha_);
    }

    private void TransitOnUpdate(float dt)
    {
        timeElapse_ += dt;
        // Clamped so an overshooting frame lands exactly on the end position; e.g. TransitionTime
        // 1 and 1.02 s elapsed gives percent 1.
        float percent = Mathf.Clamp(timeElapse_ / TransitionTime, 0.0f, 1.0f);

        if (!isCovered_)
        {
            // Slides from OutPos to the origin; Cover then sets isCovered_, so the next
            // StartTransition slides back out.
            transform.position = OddityInterpolate.Interpolate(percent, OutPos, Vector3.zero, OddityInterpolate.EaseCubicInOut);

            //go cover the scene to show loading screen
            if (percent >= 1.0f) //transit to cover state
            {
                fsm_.ChangeState((int)SceneTransitState.Cover);
            }
        }
        else
        {
            transform.position = OddityInterpolate.Interpolate(percent, Vector3.zero, OutPos, OddityInterpolate.EaseCubicInOut);

            //go back from uncover to out
            if (percent >= 1.0f) //transit to uncover state
            {
                fsm_.ChangeState((int)SceneTransitState.Uncover);
            }
        }
    }

    private void TransitOnExit(float dt)
    {

    }
    #endregion

    #region cover state
    private void CoverOnEnter(float dt)
    {
        isCovered_ = true;

        alpha_ = 0.0f;
    }

    private void CoverOnUpdate(float dt)
    {
        if (!LoadingSprite)
        {
            return;
        }

        alpha_ += dt;
        // Alpha pulses between 0.5 and 1: alpha_ 0 gives 1, alpha_ π/2 gives 0.5.
        LoadingSprite.color = new Color(1.0f, 1.0f, 1.0f, 0.5f + 0.5f * Mathf.Abs(Mathf.Cos(alpha_)));
        // |cos| repeats every π, so subtracting 2π keeps alpha_ small without changing the pulse.
        if (alpha_ > Mathf.PI * 2.0f)
        {
            alpha_ -= Mathf.PI * 2.0f;
        }
    }

    private void CoverOnExit(float dt)
    {

    }
    #endregion

    #region uncover state
    private void UncoverOnEnter(float dt)
    {
        isCovered_ = false;
    }

    private void UncoverOnUpdate(float dt)
    {

    }

    private void UncoverOnExit(float dt)
    {
    }
    #endregion


    // Use this for initialization
    void Awake()
    {
        if (!LoadingSprite)
        {
            Debug.Log("Warning! There's no \"Now Loading...\" sprite");
        }

        InitializeFSM();
    }

    // Update is called once per frame
    void Update()
    {
        fsm_.Update(Time.deltaTime);
    }

    public void StartTransition()
    {
        fsm_.ChangeState((int)SceneTransitState.Transit);
    }
}

//Finite state machine with states by int
public class OddityFSM
{
    public delegate void StateFn(float dt);

    public class FiniteState
    {
        public StateFn OnEnter;
        public StateFn OnUpdate;
        public StateFn OnExit;
    }

    private FiniteState[] states_;
    private int currentState_;

    public int CurrentState
    {
        get { return currentState_; }
    }

    /// <summary>
    /// Every slot starts with an empty FiniteState; OnEnter is not called for the initial state.
    /// </summary>
    public OddityFSM(int initialState, int totalStates)
    {
        states_ = new FiniteState[totalStates];
        for (int i = 0; i < totalStates; ++i)
        {
            states_[i] = new FiniteState();
        }
        currentState_ = initialState;
    }

    /// <summary>
    /// Whole states can be replaced; indexes outside 0 to totalStates - 1 throw.
    /// </summary>
    public FiniteState this[int index]
    {
        get { return states_[index]; }
        set { states_[index] = value; }
    }

    public void ChangeState(int state)
    {
        // Changing to the current state still runs its OnExit and then its OnEnter; both receive
        // dt 0.
        if (states_[currentState_].OnExit != null)
        {
            states_[currentState_].OnExit(0.0f);
        }
        currentState_ = state;
        if (states_[currentState_].OnEnter != null)
        {
            states_[currentState_].OnEnter(0.0f);
        }
    }

    /// <summary>
    /// A state without OnUpdate does nothing on each update.
    /// </summary>
    public void Update(float dt)
    {
        if (states_[currentState_].OnUpdate != null)
        {
            states_[currentState_].OnUpdate(dt);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): not Unity's code; just enough for the game's scripts to run here.
// UnityEvent: listeners added in code, called in order by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners_ = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners_.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners_.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners_ = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners_.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners_.ToArray())
            {
                call(arg0);
            }
        }
    }
}

// Stand-in for UnityEngine's RuntimeAnimatorController. With no state machines here, a host may give it a default state and simple transitions (parameter value or trigger -> state), which the Animator follows.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal struct Transition
        {
            public string parameter, state;
            public object value;
        }

        internal readonly List<Transition> transitions = new List<Transition>();

        public string defaultState { get; set; }

        public void AddTransition(string parameter, object value, string state)
        {
            transitions.Add(new Transition { parameter = parameter, value = value, state = state });
        }
    }
}

// Stand-in for the Unity engine (UnityEngine.Events): not part of the project's own code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Listeners called in the order they were added; Instantiate copies them into a new event.
    /// </summary>
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only listeners added at run time are kept here, while Unity's events also hold
        /// persistent listeners set in the Inspector.
        /// </summary>
        internal readonly List<Delegate> calls = new List<Delegate>();

        internal UnityEventBase Copy()
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            copy.calls.AddRange(calls);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in calls.ToArray()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in calls.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => calls.Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in calls.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }
}

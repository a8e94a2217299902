/*
 * Plain holder for a named Coroutine handle with its delay, loop count, callbacks and time-scale
 * flag. The constructor fills only name, coroutine, delay, loopCount, call and unscaledTime, so
 * onUpdate, onComplete and loopComplete stay null until assigned.
 */
using UnityEngine;

namespace Sollaren
{
    public class CoroutineData
    {
        public string Name;
        public Coroutine coroutine;
        public float delay;
        public int loopCount;
        public System.Action call;
        public System.Action<float> onUpdate;
        public System.Action onComplete;
        public System.Action loopComplete;
        public bool unscaledTime;

        public CoroutineData(string name, Coroutine coroutine, float delay, int loopCount, System.Action call,
            bool unscaledTime)
        {
            Name = name;
            this.coroutine = coroutine;
            this.delay = delay;
            this.loopCount = loopCount;
            this.call = call;
            this.unscaledTime = unscaledTime;
        }
    }
}

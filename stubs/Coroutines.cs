// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// What a coroutine can wait for; Engine resumes them in the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal int endFrame;
        internal double until;
        internal bool done;
    }

    /// <summary>
    /// Waits in scaled time, so nothing resumes while the time scale is 0.
    /// </summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double until;

        public WaitForSecondsRealtime(float time) => until = Time.realtimeD + time;
        public override bool keepWaiting => Time.realtimeD + 1e-6 < until;
    }
}

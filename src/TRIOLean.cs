/*
 * Tweens a float or Vector3 between two values over a time span, using coroutines on a host
 * MonoBehaviour and reporting each frame through onUpdate. One instance runs one tween at a time,
 * and leaning holds the current pass. Each pass that repeats starts the next pass as a new
 * coroutine and stores it in leaning, so Stop targets the live pass. Loop counts the remaining
 * passes, with -1 meaning endless, and PingPong swaps the endpoints on every repeat.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Sollaren
{
    public class TRIOLean
    {
        /// <summary>
        /// Counts the remaining passes, including the current one. -1 repeats forever, and any
        /// other value of 1 or less ends after the running pass.
        /// </summary>
        public int Loop = 0;
        public Coroutine leaning;

        public Coroutine setValue(MonoBehaviour behaviour, float from, float to, float time, int loopCount,
            LoopType type, float delay, Action<float> onUpdate, Action onComplete, Action loopComplete,
            bool ignoreTimeScale = false)
        {
            // A busy instance refuses a new tween and returns null instead of queuing it. The
            // caller must Stop it or wait for it to complete.
            if (leaning != null)
            {
                return null;
            }

            Loop = loopCount;
            // StartCoroutine runs ISetValue up to its first yield at once, so behaviour and
            // onComplete are already set when this returns and Stop can use them.
            leaning = behaviour.StartCoroutine(ISetValue(behaviour, from, to, time, onUpdate, onComplete, loopComplete,
                delay, type, ignoreTimeScale));
            return leaning;
        }

        private Action onComplete;
        private MonoBehaviour behaviour;

        /// <summary>
        /// The completion callback fires before the coroutine halts, so listeners see completion
        /// whether the tween is stopped or finishes; the instance is then free for a new tween.
        /// </summary>
        public void Stop()
        {
            onComplete?.Invoke();
            if (leaning != null)
            {
                behaviour.StopCoroutine(leaning);
                leaning = null;
            }
        }

        IEnumerator ISetValue(MonoBehaviour behaviour, float from, float to, float time, Action<float> onUpdate,
            Action onComplete, Action loopComplete, float delay, LoopType type, bool ignoreTimeScale = false)
        {
            this.behaviour = behaviour;
            this.onComplete = onComplete;
            // The delay applies only to the first pass, because every restart passes 0.
            // WaitForSeconds counts scaled time even when ignoreTimeScale is set.
            yield return new WaitForSeconds(delay);
            float elapsedTime = 0;
            while (elapsedTime < time)
            {
                if (ignoreTimeScale)
                {
                    elapsedTime += Time.unscaledDeltaTime;
                }
                else
                {
                    elapsedTime += Time.deltaTime;
                }

                // Mathf.Lerp clamps its fraction to 0..1, so the overshooting final frame reports
                // exactly to. With a time of zero or less the loop never runs and no update fires.
                onUpdate(Mathf.Lerp(@from, to, elapsedTime / time));
                yield return null;
            }

            // With loopCount 3, pass one sees 3 and drops it to 2, pass two drops it to 1, and
            // pass three ends and calls onComplete. So three passes run and loopComplete fires
            // twice.
            if (Loop == -1)
            {
                if (type == LoopType.Normal)
                {
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, from, to, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }
                else if (type == LoopType.PingPong)
                {
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, to, from, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }

                // loopComplete runs after the next pass is already scheduled, and it must be
                // non-null whenever a repeat happens.
                loopComplete();
            }
            else if (Loop > 1)
            {
                if (type == LoopType.Normal)
                {
                    Loop--;
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, from, to, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }
                else if (type == LoopType.PingPong)
                {
                    Loop--;
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, to, from, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }

                loopComplete();
            }
            else
            {
                // Clearing leaning before onComplete lets the completion callback start a new
                // tween on this same instance.
                leaning = null;
                onComplete();
            }
        }

        /// <summary>
        /// Vector3 counterpart of setValue, with the same busy check, loop and delay rules.
        /// Vector3.Lerp also clamps, so the last update is exactly to.
        /// </summary>
        public Coroutine setVector(MonoBehaviour behaviour, Vector3 from, Vector3 to, float time, int loopCount,
            LoopType type, float delay, Action<Vector3> onUpdate, Action onComplete, Action loopComplete,
            bool ignoreTimeScale = false)
        {
            if (leaning != null)
            {
                return null;
            }

            Loop = loopCount;
            leaning = behaviour.StartCoroutine(ISetValue(behaviour, from, to, time, onUpdate, onComplete, loopComplete,
                delay, type, ignoreTimeScale));
            return leaning;
        }

        IEnumerator ISetValue(MonoBehaviour behaviour, Vector3 from, Vector3 to, float time, Action<Vector3> onUpdate,
            Action onComplete, Action loopComplete, float delay, LoopType type, bool ignoreTimeScale = false)
        {
            this.behaviour = behaviour;
            this.onComplete = onComplete;
            yield return new WaitForSeconds(delay);
            float elapsedTime = 0;
            while (elapsedTime < time)
            {
                if (ignoreTimeScale)
                {
                    elapsedTime += Time.unscaledDeltaTime;
                }
                else
                {
                    elapsedTime += Time.deltaTime;
                }

                onUpdate(Vector3.Lerp(from, to, elapsedTime / time));
                yield return null;
            }

            if (Loop == -1)
            {
                if (type == LoopType.Normal)
                {
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, from, to, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }
                else if (type == LoopType.PingPong)
                {
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, to, from, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }

                loopComplete();
            }
            else if (Loop > 1)
            {
                if (type == LoopType.Normal)
                {
                    Loop--;
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, from, to, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }
                else if (type == LoopType.PingPong)
                {
                    Loop--;
                    leaning = behaviour.StartCoroutine(ISetValue(behaviour, to, from, time, onUpdate, onComplete,
                        loopComplete, 0, type, ignoreTimeScale));
                }

                loopComplete();
            }
            else
            {
                leaning = null;
                onComplete();
            }
        }
    }
}

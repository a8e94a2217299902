/*
 * Static helpers for Unity: array copies that grow or shrink by one, linear range remapping,
 * string extraction and filtering, audio source presets, seconds-to-clock text, and named delayed
 * calls and float tweens. The delayed calls and tweens share one static dictionary keyed by name,
 * where each entry holds the running coroutine, delay, loop count and callbacks. Their coroutines
 * run on TRIOManager.Instance, so that instance must exist before DelayedCall or setValue. Each
 * coroutine pass looks its entry up again by name, so SetDelay and SetLoop changes are seen on a
 * later pass, and StopCall removes the entry that IsCalling checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Text.RegularExpressions;

namespace Sollaren
{
    public static class TRIOUtils
    {
        #region Array
        /// <summary>
        /// Builds a new array one longer and leaves the input unchanged, so the caller must use the
        /// return value; for example [a, b] with c gives [a, b, c].
        /// </summary>
        public static T[] AddArray<T>(this T[] array, T item)
        {
            T[] copiedArray = new T[array.Length + 1];

            for (int i = 0; i < array.Length; i++)
                copiedArray[i] = array[i];

            copiedArray[array.Length] = item;
            return copiedArray;
        }

        /// <summary>
        /// Shifts every element after index one slot left, then shrinks the array through the ref
        /// parameter; for example [a, b, c] with index 0 becomes [b, c].
        /// </summary>
        public static void RemoveAt<T>(ref T[] arr, int index)
        {
            for (int i = index; i < arr.Length - 1; i++)
            {
                arr[i] = arr[i + 1];
            }

            System.Array.Resize(ref arr, arr.Length - 1);
        }
        #endregion

        /// <summary>
        /// Normalize a value between a range
        /// </summary>
        /// <param name="val">The value you want to normalize</param>
        /// <param name="valmin">The minimum you val could go to</param>
        /// <param name="valmax">The maximum your val could go to</param>
        /// <param name="min">The minimum you want your range to be</param>
        /// <param name="max">The maximum for your range</param>
        public static float Normalize(float val, float valmin, float valmax, float min, float max)
        {
            // Result is not clamped, so values outside valmin..valmax extrapolate; for example 5
            // in 0..10 mapped to 0..100 gives 50, and 15 gives 150.
            return (((val - valmin) / (valmax - valmin)) * (max - min)) + min;
        }

        #region String
        public static string GetStringBetweenCharacters(string input, char charFrom, char charTo)
        {
            int posFrom = input.IndexOf(charFrom);
            if (posFrom != -1) //if found char
            {
                // Searching for charTo from after charFrom lets both characters be the same;
                // "a[bc]d" with '[' and ']' gives "bc", and "|x|" with '|' twice gives "x".
                int posTo = input.IndexOf(charTo, posFrom + 1);
                if (posTo != -1) //if found char
                {
                    return input.Substring(posFrom + 1, posTo - posFrom - 1);
                }
            }

            // Returned when either character is missing, and also for "[]", so the caller cannot
            // tell these cases apart.
            return string.Empty;
        }

        public static void RemoveSymbols(ref string input)
        {
            if (string.IsNullOrEmpty(input)) return;
            // Keeps only ASCII letters, digits and spaces, so "Héllo, world!" becomes "Hllo
            // world".
            input = Regex.Replace(input, "[^a-zA-Z0-9 ]", "", RegexOptions.CultureInvariant);
        }

        #endregion


        #region Audio
        /// <summary>
        /// uses to set priset on the audio source to use TRIOManager.Instance.Play2D() or TRIOManager.Instance.Play3D()
        /// </summary>
        public static void AudioSourcePreset(AudioSource source, AudioMode mode)
        {
            // Any mode other than _2D gets the 3D preset.
            if (mode == AudioMode._2D)
            {
                source.spatialBlend = 0;
                source.rolloffMode = AudioRolloffMode.Logarithmic;
                source.minDistance = 1f;
                source.maxDistance = 500f;
            }
            else
            {
                source.spatialBlend = 1;
                source.rolloffMode = AudioRolloffMode.Linear;
                source.minDistance = 1f;
                source.maxDistance = 80f;
            }

        }
        #endregion

        public static string TimeSpan(float time)
        {
            TimeSpan t = System.TimeSpan.FromSeconds(time);
            string answer;

            // Exactly 60 falls to the plain-seconds branch and gives "60". Example: 75 gives
            // "01:15", 3725 gives "01:02:05", and the hours run past a day, so 90000 gives
            // "25:00:00".
            if (time > 60f && time < 3600)
            {
                answer = t.ToString("mm\\:ss");
            }
            else if (time >= 3600)
            {
                answer = $"{(int)t.TotalHours:00}:{t:mm\\:ss}";
            }
            else
            {
                // Times up to 60 seconds are rounded to whole seconds, so 59.6 gives "60".
                answer = Mathf.Round(time).ToString();
            }
            return answer;
        }

        #region Delay Actions

        /// <summary>
        /// Delayed calls and tweens share these keys, so starting either kind under a name in use
        /// replaces whatever ran under it.
        /// </summary>
        static Dictionary<string, CoroutineData> coroutines = new Dictionary<string, CoroutineData>();

        public static Dictionary<string, CoroutineData> Coroutines
        {
            get => coroutines;
        }

        /// <summary>
        /// must have a instance of TRIOManager ready for usage
        /// </summary>
        public static void DelayedCall(string delayName, float delay, Action call, int loopCount = -1, bool unscaledTime = false)
        {
            // The old entry must be removed first because Dictionary.Add throws on a duplicate
            // key.
            if (coroutines.ContainsKey(delayName))
            {
                StopCall(delayName);
            }

            // The entry is added before the coroutine starts because delayedCall reads it by name
            // as soon as it begins.
            coroutines.Add(delayName, new CoroutineData(delayName, null, delay, loopCount, call, unscaledTime));

            coroutines[delayName].coroutine = TRIOManager.Instance.StartCoroutine(delayedCall(delayName));
        }

        public static void StopCall(string delayName)
        {
            // With no TRIOManager instance the entry stays in the dictionary.
            if (coroutines.ContainsKey(delayName) && TRIOManager.Instance != null)
            {
                TRIOManager.Instance.StopCoroutine(coroutines[delayName].coroutine);
                coroutines.Remove(delayName);
            }
        }

        public static void SetDelay(string delayName, float newDelay)
        {
            if (coroutines.ContainsKey(delayName))
            {
                coroutines[delayName].delay = newDelay;
            }
        }

        public static void SetLoop (string delayName, int loopCount)
        {
            if (coroutines.ContainsKey(delayName))
            {
                coroutines[delayName].loopCount = loopCount;
            }
        }

        public static bool IsCalling(string callName)
        {
            return coroutines.ContainsKey(callName);
        }

        /// <summary>
        /// Each pass waits the entry's current delay, invokes the call, then starts a fresh
        /// coroutine for the next pass.
        /// </summary>
        private static IEnumerator delayedCall (string delayName)
        {
            if(!coroutines.ContainsKey(delayName))
            {
                yield return null;
            }

            if (!coroutines[delayName].unscaledTime)
                yield return new WaitForSeconds(coroutines[delayName].delay);
            else
                yield return new WaitForSecondsRealtime(coroutines[delayName].delay);

            if (coroutines[delayName].call != null)
            {
                // Holding this entry lets the check after the call tell whether the callback
                // replaced or removed it.
                CoroutineData data = coroutines[delayName];
                data.call?.Invoke();
                // A call that stopped or restarted its own name has ended this pass.
                if (!coroutines.TryGetValue(delayName, out CoroutineData current) || current != data) yield break;

                // With loopCount -1 the call repeats until stopped; with 0 or 1 it runs once, and
                // with n above 1 it runs n times. For example, 2 runs, drops to 1 and restarts,
                // then runs, drops to 0 and stops.
                if (coroutines[delayName].loopCount != 0 || coroutines[delayName].loopCount == -1)
                {
                    if(coroutines[delayName].loopCount != -1)
                    {
                        coroutines[delayName].loopCount--;
                    }

                    if (coroutines[delayName].loopCount == -1 || coroutines[delayName].loopCount > 0)
                        coroutines[delayName].coroutine = TRIOManager.Instance.StartCoroutine(delayedCall(delayName));
                    else
                        StopCall(delayName);
                }
                else
                {
                    StopCall(delayName);
                }
            }
            else
            {
                StopCall(delayName);
            }
        }
        #endregion

        #region Set Value
        /// <summary>
        /// The delay applies before the first pass only, and the entry's call field stays null
        /// because tweens report through onUpdate, onComplete and loopComplete.
        /// </summary>
        public static void setValue(string name, float from, float to, float time, int loopCount, LoopType type, float delay, Action<float> onUpdate, Action onComplete, Action loopComplete, bool unscaledTime = false)
        {
            if (coroutines.ContainsKey(name))
            {
                StopCall(name);
            }
            CoroutineData data = new CoroutineData(name, null, delay, loopCount, null, unscaledTime);
            data.onUpdate = onUpdate;
            data.onComplete = onComplete;
            data.loopComplete = loopComplete;

            coroutines.Add(name, data);

            coroutines[name].coroutine = TRIOManager.Instance.StartCoroutine(ISetValue(name, from, to, time, type));
        }

        private static IEnumerator ISetValue(string name, float from, float to, float time, LoopType type)
        {
            if (!coroutines.ContainsKey(name))
            {
                yield return null;
            }

            if (!coroutines[name].unscaledTime)
                yield return new WaitForSeconds(coroutines[name].delay);
            else
                yield return new WaitForSecondsRealtime(coroutines[name].delay);


            float elapsedTime = 0f;
            // If time is zero or less the loop is skipped and onUpdate is never invoked.
            while (elapsedTime < time)
            {
                if (!coroutines[name].unscaledTime)
                    elapsedTime += Time.deltaTime;
                else
                    elapsedTime += Time.unscaledDeltaTime;

                // Mathf.Lerp clamps its fraction to 1, so the last update passes exactly `to` even
                // when elapsedTime overshoots; from 0 to 10 over 2 seconds, 0.5 seconds in gives
                // 2.5.
                coroutines[name].onUpdate?.Invoke(Mathf.Lerp(from, to, elapsedTime / time));

                yield return null;
            }


            // The tween runs loopCount + 1 times, and -1 repeats forever. Normal restarts from
            // `from`, and PingPong swaps the direction. A callback that stops or restarts this
            // name ends this pass.
            CoroutineData data = coroutines[name];
            if (coroutines[name].loopCount != 0 || coroutines[name].loopCount == -1)
            {
                if (coroutines[name].loopCount == -1 || coroutines[name].loopCount > 0)
                {
                    // Later passes start at once, without the initial delay.
                    coroutines[name].delay = 0;

                    // The next pass starts before loopComplete runs and before the count drops,
                    // but it reads loopCount only after its own tween, so it sees the lowered
                    // value.
                    if(type == LoopType.Normal)
                        coroutines[name].coroutine = TRIOManager.Instance.StartCoroutine(ISetValue(name, from, to, time, type));
                    else if(type == LoopType.PingPong)
                        coroutines[name].coroutine = TRIOManager.Instance.StartCoroutine(ISetValue(name, to, from, time, type));

                    coroutines[name].loopComplete?.Invoke();
                    if (!coroutines.TryGetValue(name, out CoroutineData current) || current != data) yield break;

                    if (coroutines[name].loopCount != -1)
                    {
                        coroutines[name].loopCount--;
                    }
                }
                else
                {
                    coroutines[name].onComplete?.Invoke();
                    if (coroutines.TryGetValue(name, out CoroutineData current) && current == data) StopCall(name);
                }
            }
            else
            {
                coroutines[name].onComplete?.Invoke();
                if (coroutines.TryGetValue(name, out CoroutineData current) && current == data) StopCall(name);
            }
        }
        #endregion
    }
}

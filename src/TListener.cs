/*
 * Exposes one character's events to the Inspector. On enable it subscribes a handler to each of
 * thirteen character events. A handler whose kind is listed in listener invokes its matching
 * UnityEvent after its own delay, through a coroutine; MarkTimeTick fires at once instead. Speak
 * start and speak end both stop a stored pending speak-end coroutine, so a later speech event
 * cancels an earlier delayed OnSpeakEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Sollaren
{
    [AddComponentMenu("TRIO/TRIOListener[TListener]")]
    public class TListener : MonoBehaviour
    {
        public enum Listener
        {
            SpeakStart,
            SpeakSequence,
            SpeakEnd,
            AchievedMark,
            LoadMark,
            RemoveMark,
            SuppressedMark,
            ReleasedMark,
            MarkTimeTick,
            InfluenceChangedMark,
            StateChanged,
            StateInfluenceChanged,
            TriggerState
        }

        [SerializeField] TCharacter character;
        /// <summary>
        /// When false, OnDisable leaves the subscriptions in place and Registered stays true, so
        /// re-enabling does not subscribe a second time.
        /// </summary>
        [SerializeField] bool RemoveListenersOnDisable = true;
        /// <summary>
        /// Subscriptions are made for every kind regardless; this list only decides which handlers
        /// pass the event on to their UnityEvent.
        /// </summary>
        [SerializeField] public List<Listener> listener = new List<Listener>();

        // Speak

        [SerializeField] float delaySpeakStart;
        [SerializeField] UnityEvent OnStartSpeak;

        [SerializeField] float delaySpeakSequence;
        [SerializeField] UnityEvent<string> OnSpeakSequence;

        [SerializeField] float delaySpeakEnd;
        [SerializeField] UnityEvent OnSpeakEnd;

        // Mark
        [SerializeField] float delayAchievedMark;
        [SerializeField] UnityEvent<Mark> OnAchievedMark;

        [SerializeField] float delayMarkLoad;
        [SerializeField] UnityEvent<Mark> OnMarkLoad;

        [SerializeField] float delayRemoveMark;
        [SerializeField] UnityEvent<Mark, Reason> OnRemoveMark;

        [SerializeField] float delaySuppressedMark;
        [SerializeField] UnityEvent<Mark> OnSuppressedMark;

        [SerializeField] float delayReleasedMark;
        [SerializeField] UnityEvent<Mark> OnReleasedMark;

        /// <summary>
        /// Has no delay field; its handler invokes it directly.
        /// </summary>
        [SerializeField] UnityEvent<Mark> MarkTimeTick;

        [SerializeField] float delayStackMark;
        /// <summary>
        /// delayStackMark is the delay used for this event.
        /// </summary>
        [SerializeField] UnityEvent<Mark, int> OnMarkInfluenceChanged;


        // State
        [SerializeField] float delayStateChanged;
        /// <summary>
        /// The handler passes IState values here, which the language converts to string when it
        /// invokes the event.
        /// </summary>
        [SerializeField] UnityEvent<string, string> OnStateChanged;

        [SerializeField] float delayStateInfluenceChanged;
        [SerializeField] UnityEvent<string, int> OnStateInfluenceChanged;

        [SerializeField] float delayTriggerState;
        [SerializeField] UnityEvent<IState, Mark> OnTriggerState;

        /// <summary>
        /// Set once all thirteen subscriptions are made and cleared when they are removed; OnEnable
        /// returns early while it is true.
        /// </summary>
        public bool Registered;
        /// <summary>
        /// Holds the pending speak-end call so that the next speak start or end can stop it.
        /// </summary>
        Coroutine endCoroutine;

        void OnEnable()
        {
            // With no character there is nothing to subscribe to. With Registered already set, the
            // guard keeps the handlers from being added again.
            if (character == null || Registered)
            {
                return;
            }

            character.SpeakStartRegister(OnSpeakStart_Method);
            character.SpeakSequenceRegister(OnSpeakSequence_Method);
            character.SpeakEndRegister(OnSpeakEnd_Method);
            character.AchievedMarkRegister(OnAchievedMark_Method);
            character.LoadMarkRegister(OnLoadMark_Method);
            character.RemoveMarkRegister(OnRemoveMark_Method);
            character.SuppressedMarkRegister(OnSuppressedMark_Method);
            character.ReleasedMarkRegister(OnReleasedMark_Method);
            character.MarkChangedInfluenceRegister(OnMarkChangedInfluence_Method);
            character.StateChangedRegister(OnStateChanged_Method);
            character.MarkTimeTickRegister(OnMarkTimeTick_Method);
            character.StateInfluenceChangedRegister(OnStateInfluenceChanged_Method);
            character.TriggerStateRegister(OnTriggerState_Method);
            Registered = true;
        }
        
        void OnDisable()
        {
            // Returning here keeps Registered true, which matches the subscriptions still in
            // place.
            if (character == null || !RemoveListenersOnDisable)
            {
                return;
            }

            character.SpeakStartUnRegister(OnSpeakStart_Method);
            character.SpeakSequenceUnRegister(OnSpeakSequence_Method);
            character.SpeakEndUnRegister(OnSpeakEnd_Method);
            character.AchievedMarkUnRegister(OnAchievedMark_Method);
            character.LoadMarkUnRegister(OnLoadMark_Method);
            character.RemoveMarkUnRegister(OnRemoveMark_Method);
            character.SuppressedMarkUnRegister(OnSuppressedMark_Method);
            character.ReleasedMarkUnRegister(OnReleasedMark_Method);
            character.MarkChangedInfluenceUnRegister(OnMarkChangedInfluence_Method);
            character.StateChangedUnRegister(OnStateChanged_Method);
            character.MarkTimeTickUnRegister(OnMarkTimeTick_Method);
            character.StateInfluenceChangedUnRegister(OnStateInfluenceChanged_Method);
            character.TriggerStateUnRegister(OnTriggerState_Method);
            Registered = false;
        }

        void OnTriggerState_Method(IState triggeredState, Mark trigger)
        {
            if (listener.Contains(Listener.TriggerState))
            {
                // The lambda captures the event's arguments, so the delayed invocation uses the
                // values from the moment the event fired.
                StartCoroutine(CallMethod(delayTriggerState, () => OnTriggerState.Invoke(triggeredState, trigger)));
            }
        }

        void OnStateInfluenceChanged_Method(IState state, int influence, int oldInfluence)
        {
            if (listener.Contains(Listener.StateInfluenceChanged))
            {
                // Only the new influence reaches the UnityEvent; oldInfluence is dropped.
                StartCoroutine(CallMethod(delayStateInfluenceChanged, () => OnStateInfluenceChanged.Invoke(state, influence)));
            }
        }

        void OnMarkTimeTick_Method(Mark mark)
        {
            if (listener.Contains(Listener.MarkTimeTick))
            {
                // Invoked at once, with no coroutine and no delay.
                MarkTimeTick.Invoke(mark);
            }
        }

        void OnStateChanged_Method(IState oldState, IState newState)
        {
            if (listener.Contains(Listener.StateChanged))
            {
                StartCoroutine(CallMethod(delayStateChanged, () => OnStateChanged.Invoke(oldState, newState)));
            }
        }

        private void OnMarkChangedInfluence_Method(Mark mark, int influence)
        {
            if (listener.Contains(Listener.InfluenceChangedMark))
            {
                StartCoroutine(CallMethod(delayStackMark, () => OnMarkInfluenceChanged.Invoke(mark, influence)));
            }
        }

        private void OnReleasedMark_Method(Mark mark)
        {
            if (listener.Contains(Listener.ReleasedMark))
            {
                StartCoroutine(CallMethod(delayReleasedMark, () => OnReleasedMark.Invoke(mark)));
            }
        }

        private void OnSuppressedMark_Method(Mark mark)
        {
            if (listener.Contains(Listener.SuppressedMark))
            {
                StartCoroutine(CallMethod(delaySuppressedMark, () => OnSuppressedMark.Invoke(mark)));
            }
        }

        private void OnRemoveMark_Method(Mark mark, Reason reason)
        {
            if (listener.Contains(Listener.RemoveMark))
            {
                StartCoroutine(CallMethod(delayRemoveMark, () => OnRemoveMark.Invoke(mark, reason)));
            }
        }

        void OnLoadMark_Method(Mark mark)
        {
            if (listener.Contains(Listener.LoadMark))
            {
                StartCoroutine(CallMethod(delayMarkLoad, () => OnMarkLoad.Invoke(mark)));
            }
        }

        void OnAchievedMark_Method(Mark mark)
        {
            if (listener.Contains(Listener.AchievedMark))
            {
                StartCoroutine(CallMethod(delayAchievedMark, () => OnAchievedMark.Invoke(mark)));
            }
        }

        void OnSpeakEnd_Method()
        {
            // Stopping the earlier pending call first means two quick end events fire OnSpeakEnd
            // only once. For example, ends 0.1 s apart with delaySpeakEnd 0.5 produce one call.
            if (endCoroutine != null)
            {
                StopCoroutine(endCoroutine);
            }

            if (listener.Contains(Listener.SpeakEnd))
            {
                endCoroutine =
                    StartCoroutine(CallMethod(delaySpeakEnd, () => OnSpeakEnd.Invoke()));
            }
        }

        void OnSpeakSequence_Method(string sequence, SpeakState speakState)
        {
            if (listener.Contains(Listener.SpeakSequence))
            {
                // speakState is dropped; only the sequence text reaches the UnityEvent.
                StartCoroutine(CallMethod(delaySpeakSequence, () => OnSpeakSequence.Invoke(sequence)));
            }
        }

        void OnSpeakStart_Method()
        {
            // A new speech start cancels a delayed end from the previous speech, so OnSpeakEnd
            // cannot fire after the new speech has begun.
            if (endCoroutine != null)
            {
                StopCoroutine(endCoroutine);
            }

            if (listener.Contains(Listener.SpeakStart))
            {
                // The start coroutine is not stored, so nothing later cancels it.
                StartCoroutine(CallMethod(delaySpeakStart, () => OnStartSpeak.Invoke()));
            }
        }

        /// <summary>
        /// Waits delay seconds, then runs method. Because Unity stops a GameObject's coroutines
        /// when it is deactivated, pending calls are lost in that case.
        /// </summary>
        IEnumerator CallMethod(float delay, System.Action method)
        {
            yield return new WaitForSeconds(delay);
            method();
        }
    }
}

/*
 * Base class for scripts that react to TRIO events for all characters. On enable it subscribes its
 * nineteen virtual handlers to TRIOManager's static events for speech, marks, states, messages and
 * saving, and on disable it unsubscribes them. Every handler body here is empty, so subclasses
 * override only what they need. A registered flag and a check on the manager's Instance keep
 * subscribing and unsubscribing in step.
 */
using UnityEngine;

namespace Sollaren
{
    /// <summary>
    /// The negative order makes Unity run this script's OnEnable before scripts at the default
    /// order 0.
    /// </summary>
    [DefaultExecutionOrder(-198)]
    public abstract class TRIOMonoBehaviour : MonoBehaviour
    {
        /// <summary>
        /// When false, OnDisable keeps the subscriptions in place, so handlers go on receiving
        /// events while the component is disabled.
        /// </summary>
        [SerializeField] bool RemoveListenersOnDisable = true;
        
        /// <summary>
        /// True from a completed subscription until an unsubscribe, so OnEnable does not add the
        /// handlers twice.
        /// </summary>
        bool registered;

        /// <summary>
        /// Subclasses that override OnEnable or OnDisable must call the base method, or the
        /// handlers are never subscribed, or never removed.
        /// </summary>
        public virtual void OnEnable()
        {
            // If TRIOManager.Instance is still null here, nothing is subscribed and registered
            // stays false. No retry happens until the component is enabled again, so the manager
            // has to exist first.
            if (registered || TRIOManager.Instance == null)
            {
                return;
            }

            // The handler names don't always mirror the event names. OnStartSpeak goes with
            // SpeakStart, OnChangeMarkInfluence with MarkInfluenceChanged, and OnStateTriggered
            // with TriggeredState.
            TRIOManager.SpeakStartRegister(OnStartSpeak);
            TRIOManager.SpeakSequenceRegister(OnSpeakSequence);
            TRIOManager.SpeakEndRegister(OnSpeakEnd);
            TRIOManager.AchievedMarkRegister(OnAchievedMark);
            TRIOManager.LoadMarkRegister(OnLoadMark);
            TRIOManager.MarkInfluenceChangedRegister(OnChangeMarkInfluence);
            TRIOManager.RemoveMarkRegister(OnRemoveMark);
            TRIOManager.TriggeredStateRegister(OnStateTriggered);
            TRIOManager.StateChangedRegister(OnStateChanged);
            TRIOManager.StateInfluenceChangedRegister(OnStateInfluenceChanged);
            TRIOManager.SuppressedMarkRegister(OnSuppressedMark);
            TRIOManager.ReleasedMarkRegister(OnReleasedMark);
            TRIOManager.OnMessageRegister(OnMessage);
            // These five save-system hooks cover a whole-game save or load, a single character's
            // save or load, and removal of the save file or of one character's save.
            TRIOManager.TSaveSystem_SaveRegister(TSaveSystem_OnSave);
            TRIOManager.TSaveSystem_LoadRegister(TSaveSystem_OnLoad);
            TRIOManager.TSaveSystem_SaveCharacterRegister(TSaveSystem_OnSaveCharacter);
            TRIOManager.TSaveSystem_LoadCharacterRegister(TSaveSystem_OnLoadCharacter);
            TRIOManager.TSaveSystem_RemovedSaveFileRegister(TSaveSystem_OnRemoveSaveFile);
            TRIOManager.TSaveSystem_RemovedSaveOfCharacterRegister(TSaveSystem_OnRemoveSaveCharacter);
            registered = true;
        }

        public virtual void OnDisable()
        {
            // Returning here leaves registered true, so the next OnEnable adds no duplicate
            // handlers. Without a manager instance, the unsubscribe calls are skipped as well.
            if (!RemoveListenersOnDisable || TRIOManager.Instance == null)
            {
                return;
            }

            // Each call passes the same method group registered in OnEnable, which is what lets
            // the matching subscription be removed.
            TRIOManager.SpeakStartUnRegister(OnStartSpeak);
            TRIOManager.SpeakSequenceUnRegister(OnSpeakSequence);
            TRIOManager.SpeakEndUnRegister(OnSpeakEnd);
            TRIOManager.AchievedMarkUnRegister(OnAchievedMark);
            TRIOManager.LoadMarkUnRegister(OnLoadMark);
            TRIOManager.MarkInfluenceChangedUnRegister(OnChangeMarkInfluence);
            TRIOManager.RemoveMarkUnRegister(OnRemoveMark);
            TRIOManager.TriggeredStateUnRegister(OnStateTriggered);
            TRIOManager.StateChangedUnRegister(OnStateChanged);
            TRIOManager.StateInfluenceChangedUnRegister(OnStateInfluenceChanged);
            TRIOManager.SuppressedMarkUnRegister(OnSuppressedMark);
            TRIOManager.ReleasedMarkUnRegister(OnReleasedMark);
            TRIOManager.OnMessageUnRegister(OnMessage);
            TRIOManager.TSaveSystem_SaveUnRegister(TSaveSystem_OnSave);
            TRIOManager.TSaveSystem_LoadUnRegister(TSaveSystem_OnLoad);
            TRIOManager.TSaveSystem_SaveCharacterUnRegister(TSaveSystem_OnSaveCharacter);
            TRIOManager.TSaveSystem_LoadCharacterUnRegister(TSaveSystem_OnLoadCharacter);
            TRIOManager.TSaveSystem_RemovedSaveFileUnRegister(TSaveSystem_OnRemoveSaveFile);
            TRIOManager.TSaveSystem_RemovedSaveOfCharacterUnRegister(TSaveSystem_OnRemoveSaveCharacter);
            registered = false;
        }

        #region TRIO Events
        
        // ============================
        // OnStartSpeak
        // dialogue start speaking
        // ============================
        public virtual void OnStartSpeak(TCharacter character)
        {

        }

        // ============================
        // OnSpeakSequence
        // dialogue is speaking
        // ============================
        public virtual void OnSpeakSequence(TCharacter character, string text, SpeakState speakState)
        {

        }
        // ============================
        // OnSpeakEnd
        // dialogue end speaking
        // ============================
        public virtual void OnSpeakEnd(TCharacter character)
        {

        }

        // ============================
        // OnAchievedMark
        // - mark: reached mark
        // ============================
        public virtual void OnAchievedMark(TCharacter character, Mark mark)
        {
        }

        // ============================
        // OnChangeMarkInfluence
        // - mark: influenced mark
        // ============================
        public virtual void OnChangeMarkInfluence(TCharacter character, Mark mark, int changedInfluence)
        {
        }


        /// <summary>
        /// Subscribed to the manager's released-mark event and receives the character and the mark;
        /// empty here, for subclasses to override.
        /// </summary>
        public virtual void OnReleasedMark(TCharacter character, Mark mark)
        {

        }

        /// <summary>
        /// Subscribed to the manager's suppressed-mark event, with the same arguments as
        /// OnReleasedMark.
        /// </summary>
        public virtual void OnSuppressedMark(TCharacter character, Mark mark)
        {

        }

        // ============================
        // OnStateInfluenceChanged
        // - state: influenced state -  when any mark change my influence
        // ============================
        public virtual void OnStateInfluenceChanged(TCharacter character, IState state, int influence, int oldInfluence)
        {
        }

        // ============================
        // OnStateChanged
        // - oldState: when state change.
        // - newState: when state change.
        // ============================
        public virtual void OnStateChanged(TCharacter character, IState oldState, IState newState)
        {
        }

        // ============================
        // OnRemoveMark
        // ============================
        public virtual void OnRemoveMark(TCharacter character, Mark mark, Reason reason)
        {
        }

        // ============================
        // OnLoadMark
        // ============================
        public virtual void OnLoadMark(TCharacter character, Mark mark)
        {
        }

        // ============================
        // OnStateTriggered
        // ============================
        public virtual void OnStateTriggered(TCharacter character, IState triggeredState, Mark trigger)
        {
        }

        /// <summary>
        /// is called when Character and Marks get a message
        /// </summary>
        public virtual void OnMessage(string message, object sender)
        {
        }

        /// <summary>
        /// is called when game is saved
        /// </summary>
        public virtual void TSaveSystem_OnSave()
        {

        }

        /// <summary>
        /// is called when game is loaded
        /// </summary>
        public virtual void TSaveSystem_OnLoad()
        {

        }
        /// <summary>
        /// is called when character is saved
        /// </summary>
        public virtual void TSaveSystem_OnSaveCharacter(TCharacter character)
        {
        }

        /// <summary>
        /// is called when character is loaded
        /// </summary>
        public virtual void TSaveSystem_OnLoadCharacter(TCharacter character)
        {
        }

        /// <summary>
        /// is called when character' save data is removed
        /// </summary>
        public virtual void TSaveSystem_OnRemoveSaveCharacter(TCharacter character)
        {
        }

        /// <summary>
        /// is called when save file is removed
        /// </summary>
        public virtual void TSaveSystem_OnRemoveSaveFile()
        {
        }

        #endregion
    }
}

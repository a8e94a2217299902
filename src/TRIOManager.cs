/*
 * Keeps one persistent manager that owns line and sequence lookups, the character list, timed mark
 * and state coroutines, and named variables read from the attached database. Other code reaches it
 * through the static Instance set in Awake, so every static member needs Awake to have run first.
 * Events are plain Action fields with static register and unregister pairs that change the
 * Instance's delegates, and the manager subscribes its own handlers while enabled. The coroutines
 * wait, recheck the character, then call back into TCharacter methods, and some restart themselves
 * to repeat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sollaren
{
    /// <summary>
    /// A negative order runs this Awake before scripts left at the default order of 0, so Instance
    /// is normally set before they call the static members.
    /// </summary>
    [DefaultExecutionOrder(-201)]
    public sealed class TRIOManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; static members dereference it without a check, so
        /// calling them before Awake, or with no manager in the scene, throws
        /// NullReferenceException.
        /// </summary>
        public static TRIOManager Instance;
        /// <summary>
        /// Empty marker types used as the type of an optional last parameter, so the struct and
        /// class overloads of GetVariable and SetVariable differ in signature; callers leave the
        /// argument out and the constraint on T picks the overload.
        /// </summary>
        public class RequireStruct<T> where T : struct { }
        public class RequireClass<T> where T : class { }
        /// <summary>
        /// Source of States and Variables; it must be assigned before those static members are
        /// used.
        /// </summary>
        public TRIODatabase database;
        /// <summary>
        /// Searched by Name in list order, so with duplicate names the first entry wins.
        /// </summary>
        public List<Line> Lines = new List<Line>();
        public List<Sequence> Sequences = new List<Sequence>();

        /// <summary>
        /// DestroyCharacter removes entries from this list unless it is told to keep the character.
        /// </summary>
        public List<TCharacter> Characters = new List<TCharacter>();

        #region Events
        #region (Speak) Events
        /// <summary>
        /// Each event is a public delegate field paired with static register and unregister methods
        /// on Instance; adding the same handler twice makes it run twice, and unregistering removes
        /// only the last added copy.
        /// </summary>
        public Action<TCharacter> _onSpeak;
        public static void SpeakStartRegister(Action<TCharacter> onSpeak)
        {
            Instance._onSpeak += onSpeak;
        }
        public static void SpeakStartUnRegister(Action<TCharacter> onSpeak)
        {
            Instance._onSpeak -= onSpeak;
        }

        public Action<TCharacter, string, SpeakState> _onSpeakSequence;
        public static void SpeakSequenceRegister(Action<TCharacter, string, SpeakState> onSpeakSequence)
        {
            Instance._onSpeakSequence += onSpeakSequence;
        }
        public static void SpeakSequenceUnRegister(Action<TCharacter, string, SpeakState> onSpeakSequence)
        {
            Instance._onSpeakSequence -= onSpeakSequence;
        }

        public Action<TCharacter> _onSpeakEnd;
        public static void SpeakEndRegister(Action<TCharacter> onSpeakEnd)
        {
            Instance._onSpeakEnd += onSpeakEnd;
        }
        public static void SpeakEndUnRegister(Action<TCharacter> onSpeakEnd)
        {
            Instance._onSpeakEnd -= onSpeakEnd;
        }
        #endregion
        #region Mark Events
        public Action<TCharacter, Mark> _onMark;
        public static void AchievedMarkRegister(Action<TCharacter, Mark> onMark)
        {
            Instance._onMark += onMark;
        }
        public static void AchievedMarkUnRegister(Action<TCharacter, Mark> onMark)
        {
            Instance._onMark -= onMark;
        }

        public Action<TCharacter, Mark> _onLoadMark;
        public static void LoadMarkRegister(Action<TCharacter, Mark> onLoadMark)
        {
            Instance._onLoadMark += onLoadMark;
        }
        public static void LoadMarkUnRegister(Action<TCharacter, Mark> onLoadMark)
        {
            Instance._onLoadMark -= onLoadMark;
        }

        /// <summary>
        /// The Reason tells handlers why the mark left; ForgotMark removes marks with
        /// Reason.Forgotten.
        /// </summary>
        public Action<TCharacter, Mark, Reason> _onRemoveMark;
        public static void RemoveMarkRegister(Action<TCharacter, Mark, Reason> onRemoveMark)
        {
            Instance._onRemoveMark += onRemoveMark;
        }
        public static void RemoveMarkUnRegister(Action<TCharacter, Mark, Reason> onRemoveMark)
        {
            Instance._onRemoveMark -= onRemoveMark;
        }

        public Action<TCharacter, Mark> _onSuppressMark;
        public static void SuppressedMarkRegister(Action<TCharacter, Mark> onSuppressMark)
        {
            Instance._onSuppressMark += onSuppressMark;
        }
        public static void SuppressedMarkUnRegister(Action<TCharacter, Mark> onSuppressMark)
        {
            Instance._onSuppressMark -= onSuppressMark;
        }

        public Action<TCharacter, Mark> _onReleasedMark;
        public static void ReleasedMarkRegister(Action<TCharacter, Mark> onReleasedMark)
        {
            Instance._onReleasedMark += onReleasedMark;
        }
        public static void ReleasedMarkUnRegister(Action<TCharacter, Mark> onReleasedMark)
        {
            Instance._onReleasedMark -= onReleasedMark;
        }

        public Action<TCharacter, Mark, int> _onMarkInfluenceChanged;
        public static void MarkInfluenceChangedRegister(Action<TCharacter, Mark, int> onMarkInfluenceChanged)
        {
            Instance._onMarkInfluenceChanged += onMarkInfluenceChanged;
        }
        public static void MarkInfluenceChangedUnRegister(Action<TCharacter, Mark, int> onMarkInfluenceChanged)
        {
            Instance._onMarkInfluenceChanged -= onMarkInfluenceChanged;
        }
        #endregion
        #region State Events
        public Action<TCharacter, IState, IState> _onStateChanged;
        public static void StateChangedRegister(Action<TCharacter, IState, IState> onStateChanged)
        {
            Instance._onStateChanged += onStateChanged;
        }
        public static void StateChangedUnRegister(Action<TCharacter, IState, IState> onStateChanged)
        {
            Instance._onStateChanged -= onStateChanged;
        }

        public Action<TCharacter, IState, int, int> _onStateInfluenceChanged;
        public static void StateInfluenceChangedRegister(Action<TCharacter, IState, int, int> onStateInfluenceChanged)
        {
            Instance._onStateInfluenceChanged += onStateInfluenceChanged;
        }
        public static void StateInfluenceChangedUnRegister(Action<TCharacter, IState, int, int> onStateInfluenceChanged)
        {
            Instance._onStateInfluenceChanged -= onStateInfluenceChanged;
        }


        public Action<TCharacter, IState, Mark> _onTriggeredState;
        public static void TriggeredStateRegister(Action<TCharacter, IState, Mark> onTriggeredState)
        {
            Instance._onTriggeredState += onTriggeredState;
        }
        public static void TriggeredStateUnRegister(Action<TCharacter, IState, Mark> onTriggeredState)
        {
            Instance._onTriggeredState -= onTriggeredState;
        }
        #endregion

        /// <summary>
        /// Message channel used by TRIOMessage; the manager's own OnMessage logs each message.
        /// </summary>
        public Action<string, object> _onMessage;
        public static void OnMessageRegister(Action<string, object> onMessage)
        {
            Instance._onMessage += onMessage;
        }
        public static void OnMessageUnRegister(Action<string, object> onMessage)
        {
            Instance._onMessage -= onMessage;
        }

        #region Save & Load Events
        public Action _onSave;
        public static void TSaveSystem_SaveRegister(Action onSave)
        {
            Instance._onSave += onSave;
        }
        public static void TSaveSystem_SaveUnRegister(Action onSave)
        {
            Instance._onSave -= onSave;
        }

        public Action _onLoad;
        public static void TSaveSystem_LoadRegister(Action onLoad)
        {
            Instance._onLoad += onLoad;
        }
        public static void TSaveSystem_LoadUnRegister(Action onLoad)
        {
            Instance._onLoad -= onLoad;
        }

        public Action<TCharacter> _onSaveCharacter;
        public static void TSaveSystem_SaveCharacterRegister(Action<TCharacter> onSaveCharacter)
        {
            Instance._onSaveCharacter += onSaveCharacter;
        }
        public static void TSaveSystem_SaveCharacterUnRegister(Action<TCharacter> onSaveCharacter)
        {
            Instance._onSaveCharacter -= onSaveCharacter;
        }

        public Action<TCharacter> _onLoadCharacter;
        public static void TSaveSystem_LoadCharacterRegister(Action<TCharacter> onLoadCharacter)
        {
            Instance._onLoadCharacter += onLoadCharacter;
        }
        public static void TSaveSystem_LoadCharacterUnRegister(Action<TCharacter> onLoadCharacter)
        {
            Instance._onLoadCharacter -= onLoadCharacter;
        }

        public Action _onRemoveSaveFile;
        public static void TSaveSystem_RemovedSaveFileRegister(Action onRemoveSaveFile)
        {
            Instance._onRemoveSaveFile += onRemoveSaveFile;
        }
        public static void TSaveSystem_RemovedSaveFileUnRegister(Action onRemoveSaveFile)
        {
            Instance._onRemoveSaveFile -= onRemoveSaveFile;
        }

        public Action<TCharacter> _onRemoveSaveCharacter;
        public static void TSaveSystem_RemovedSaveOfCharacterRegister(Action<TCharacter> onRemoveSaveOfCharacter)
        {
            Instance._onRemoveSaveCharacter += onRemoveSaveOfCharacter;
        }
        public static void TSaveSystem_RemovedSaveOfCharacterUnRegister(Action<TCharacter> onRemoveSaveOfCharacter)
        {
            Instance._onRemoveSaveCharacter -= onRemoveSaveOfCharacter;
        }
        #endregion
        #endregion

        #region Event Registration & Unregistration
        /// <summary>
        /// Subscribes the manager's own handlers, so each delegate has at least one target while
        /// the component is enabled; TRIOMessage relies on this, because it invokes _onMessage
        /// without a null check.
        /// </summary>
        private void OnEnable()
        {
            _onSpeak += OnSpeak;
            _onSpeakEnd += OnSpeakEnd;
            _onSpeakSequence += OnSpeakSequence;
            _onMark += OnMark;
            _onRemoveMark += OnRemoveMark;
            _onSuppressMark += OnSuppressedMark;
            _onReleasedMark += OnReleasedMark;
            _onMarkInfluenceChanged += OnMarkInfluenceChanged;
            _onStateChanged += OnStateChanged;
            _onStateInfluenceChanged += OnStateInfluenceChanged;
            _onTriggeredState += OnTriggeredState;
            _onLoadMark += OnLoad;
            _onMessage += OnMessage;

            _onSave += TSaveSystem_OnSave;
            _onLoad += TSaveSystem_OnLoad;
            _onSaveCharacter += TSaveSystem_OnSaveCharacter;
            _onLoadCharacter += TSaveSystem_OnLoadCharacter;
            _onRemoveSaveCharacter += TSaveSystem_OnRemoveSaveCharacter;
            _onRemoveSaveFile += TSaveSystem_OnRemoveSaveFile;
        }

        /// <summary>
        /// Removes exactly the handlers OnEnable added, so disable and re-enable cycles do not
        /// stack duplicates; removing an absent handler leaves a delegate unchanged.
        /// </summary>
        private void OnDisable()
        {
            _onSpeak -= OnSpeak;
            _onSpeakEnd -= OnSpeakEnd;
            _onSpeakSequence -= OnSpeakSequence;
            _onMark -= OnMark;
            _onRemoveMark -= OnRemoveMark;
            _onSuppressMark -= OnSuppressedMark;
            _onReleasedMark -= OnReleasedMark;
            _onMarkInfluenceChanged -= OnMarkInfluenceChanged;
            _onStateChanged -= OnStateChanged;
            _onStateInfluenceChanged -= OnStateInfluenceChanged;
            _onTriggeredState -= OnTriggeredState;
            _onLoadMark -= OnLoad;
            _onMessage -= OnMessage;

            _onSave -= TSaveSystem_OnSave;
            _onLoad -= TSaveSystem_OnLoad;
            _onSaveCharacter -= TSaveSystem_OnSaveCharacter;
            _onLoadCharacter -= TSaveSystem_OnLoadCharacter;
            _onRemoveSaveCharacter -= TSaveSystem_OnRemoveSaveCharacter;
            _onRemoveSaveFile -= TSaveSystem_OnRemoveSaveFile;
        }

        #region Event Functions
        void OnSpeak(TCharacter character)
        {

        }
        void OnSpeakEnd(TCharacter character)
        {

        }
        void OnSpeakSequence(TCharacter character, string text, SpeakState speakState)
        {

        }
        void OnMark(TCharacter character, Mark mark)
        {
        }
        void OnRemoveMark(TCharacter character, Mark mark, Reason reason)
        {
        }
        void OnSuppressedMark(TCharacter character, Mark mark)
        {
        }
        void OnReleasedMark(TCharacter character, Mark mark)
        {
        }
        void OnMarkInfluenceChanged(TCharacter character, Mark mark, int changedInfluence)
        {
        }
        void OnStateChanged(TCharacter character, IState oldState, IState newState)
        {
        }
        void OnStateInfluenceChanged(TCharacter character, IState state, int influence, int oldInfluence)
        {
        }
        void OnTriggeredState(TCharacter character, IState triggeredState, Mark trigger)
        {
        }
        void OnLoad(TCharacter character, Mark mark)
        {
        }

        void OnMessage(string message, object sender)
        {
            TRIOEditor.Log("Received Message: " + message, TLog.Log, sender);
        }

        #region Save & Load Function
        void TSaveSystem_OnSave()
        {

        }
        void TSaveSystem_OnLoad()
        {
        }
        void TSaveSystem_OnSaveCharacter(TCharacter character)
        {

        }
        void TSaveSystem_OnLoadCharacter(TCharacter character)
        {

        }
        void TSaveSystem_OnRemoveSaveCharacter(TCharacter character)
        {

        }
        void TSaveSystem_OnRemoveSaveFile()
        {

        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Invokes every _onMessage subscriber synchronously in subscription order; with the
        /// manager disabled and no outside subscribers the delegate is null and the call throws.
        /// </summary>
        public static void TRIOMessage(string message, object sender)
        {
            Instance._onMessage(message, sender);
        }

        /// <summary>
        /// Read through Instance.database on each access, so it reflects the current database list.
        /// </summary>
        public static List<IState> States { get { return Instance.database.States; } }
        /// <summary>
        /// First state in the database list, or null when that list is empty.
        /// </summary>
        public static IState DefaultState { get { return States.FirstOrDefault(); } }

        /// <summary>
        /// Linear search by exact, case-sensitive Name. A miss returns null either way, and nolog
        /// only suppresses the error log, e.g. Line("x", true) on a missing name returns null
        /// silently.
        /// </summary>
        public static Line Line(string line, bool nolog = false)
        {
            var t = Instance.Lines.Find(l => l.Name == line);
            if (t == null && !nolog) { TRIOEditor.Log("Invalid line name. - " + line, TLog.Error, Instance); return null; }

            return t;
        }
        /// <summary>
        /// Same lookup for sequences, but a miss always logs the error, and that message omits the
        /// name.
        /// </summary>
        public static Sequence Seq(string sequence)
        {
            var t = Instance.Sequences.Find(s => s.Name == sequence);
            if (t == null) { TRIOEditor.Log("Invalid sequence name.", TLog.Error, Instance); return null; }

            return t;
        }
        /// <summary>
        /// Int Random.Range excludes its maximum, so the index runs from 0 to Count - 1; with no
        /// lines Range(0, 0) returns 0 and the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static Line Line_rnd()
        {
            int rnd = UnityEngine.Random.Range(0, Instance.Lines.Count);

            return Instance.Lines[rnd];
        }
        /// <summary>
        /// Collects the names that contain keyword (ordinal, case-sensitive), picks one uniformly
        /// and resolves it through Line. For example, lines greet_a, greet_b and bye with keyword
        /// greet give two candidates, each chosen half the time. An empty keyword matches every
        /// line, and no match returns null.
        /// </summary>
        public static Line Line_rnd(string keyword)
        {
            string[] _lines = new string[0]; //This array will list the lines whose name contains the word we gave.

            foreach (Line _line in Instance.Lines)
            {
                if (_line.Name.Contains(keyword))
                {
                    _lines = _lines.AddArray(_line.Name);
                }
            }

            if (_lines.Length != 0)
            {
                int rnd = UnityEngine.Random.Range(0, _lines.Length);
                // Resolving by name returns the first line with that name, so duplicate names
                // collapse onto one line while still counting twice in the draw.
                return Line(_lines[rnd]);
            }

            return null;
        }



        /// <summary>
        /// Keeps the first manager; a later copy destroys its whole GameObject, not just this
        /// component, which also removes any other components on that object.
        /// </summary>
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                // Keeps the manager alive across scene loads, including those made through
                // LoadScene.
                DontDestroyOnLoad(this);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
        /// <summary>
        /// Counts mark.RemainingTime down by each frame's deltaTime, calling character.refTimeTick
        /// every frame, and removes the mark with Reason.Forgotten once the time reaches zero or
        /// below. For example, 1.5 seconds at 60 frames per second runs about 90 frames. A value
        /// already at or below zero skips the loop and removes the mark on the first step.
        /// </summary>
        public IEnumerator ForgotMark(TCharacter character, Mark mark)
        {
            while (mark.RemainingTime > 0)
            {
                mark.RemainingTime -= Time.deltaTime;

                character.refTimeTick(mark);

                yield return null;
            }

            // The character is checked only once the countdown ends; if the check fails, the
            // character goes to DestroyCharacter and the mark is not removed.
            if (!CheckCharacter(character))
            {
                DestroyCharacter(character);
                yield break;
            }


            character.RemoveMark(mark.Name, Reason.Forgotten);
        }
        /// <summary>
        /// Waits IncreaseTimer seconds, adds a random influence from 1 to BaseInfluence inclusive,
        /// then schedules another run of itself unless IncreaseTimer is -1; e.g. BaseInfluence 3
        /// adds 1, 2 or 3 each round.
        /// </summary>
        public IEnumerator IIncreaseMarkInfluence(TCharacter character, Mark mark)
        {
            yield return new WaitForSeconds(mark.IncreaseTimer);

            if (!CheckCharacter(character))
            {
                DestroyCharacter(character);
                yield break;
            }

            character.AddMarkInfluence(mark, UnityEngine.Random.Range(1, mark.BaseInfluence + 1));
            if (mark.IncreaseTimer != -1f)
            {
                // Stops the handle stored on the mark before replacing it, so only the newest
                // increase coroutine is stored on the mark.
                if (mark.IncreaseCoroutine != null) { StopCoroutine(mark.IncreaseCoroutine); }
                mark.IncreaseCoroutine = StartCoroutine(IIncreaseMarkInfluence(character, mark));
            }
        }
        /// <summary>
        /// Mirrors the increase routine with a negative amount, but it repeats only while
        /// character.Marked(mark, true) returns true after the change, so the decrease stops once
        /// that check fails.
        /// </summary>
        public IEnumerator IDecreaseMarkInfluence(TCharacter character, Mark mark)
        {
            yield return new WaitForSeconds(mark.DecreaseTimer);

            if (!CheckCharacter(character))
            {
                DestroyCharacter(character);
                yield break;
            }

            character.AddMarkInfluence(mark, -UnityEngine.Random.Range(1, mark.BaseInfluence + 1));
            if (mark.DecreaseTimer != -1f)
            {
                if (mark.DecreaseCoroutine != null) { StopCoroutine(mark.DecreaseCoroutine); }
                if (character.Marked(mark, true))
                {
                    mark.DecreaseCoroutine = StartCoroutine(IDecreaseMarkInfluence(character, mark));
                }
            }
        }
        /// <summary>
        /// After duration seconds, hands control back to the character's ResetTemporaryState.
        /// </summary>
        public IEnumerator ITemporaryState(TCharacter character, float duration)
        {
            yield return new WaitForSeconds(duration);

            if (!CheckCharacter(character))
            {
                DestroyCharacter(character);
                yield break;
            }

            character.ResetTemporaryState();
        }
        public IEnumerator IStateChange(TCharacter character, string stateName, float delay)
        {
            yield return new WaitForSeconds(delay);

            if (!CheckCharacter(character))
            {
                DestroyCharacter(character);
                yield break;
            }

            character.SetState(stateName);
            // Cleared after SetState, so StopCoroutines skips this finished routine and the field
            // shows no pending change.
            character.stateChangeEnumerator = null;
        }
        /// <summary>
        /// Waits to the end of the current frame, adds each default mark with -1 as the second
        /// argument, then calls RefreshData(false) once after the whole batch.
        /// </summary>
        public IEnumerator ILoadDefaultMarks(TCharacter character)
        {
            yield return new WaitForEndOfFrame();

            if (!CheckCharacter(character))
            {
                DestroyCharacter(character);
                yield break;
            }

            foreach (Mark mark in character.DefaultMarks)
            {
                character.AddMark(mark, -1);
            }
            character.RefreshData(false);
        }
        /// <summary>
        /// With dontDestroy false the character leaves Characters. Either way each mark gets
        /// KillMe, and the character's stored temporary, state change and default mark coroutines
        /// are stopped.
        /// </summary>
        public void DestroyCharacter(TCharacter character, bool dontDestroy = false)
        {
            if (!dontDestroy) Characters.Remove(character);

            foreach (var mark in character.Marks)
            {
                mark.KillMe();
            }
            // Clearing comes after the loop, because changing a list during a foreach over it
            // throws InvalidOperationException; the kept character ends up with no marks.
            if (dontDestroy)
            {
                character.Marks.Clear();
            }
            StopCoroutines(character);
        }
        /// <summary>
        /// Stops only the three handles stored on the character and leaves those fields set; mark
        /// coroutines are held on each mark instead.
        /// </summary>
        public void StopCoroutines(TCharacter character)
        {
            if (character.temporaryEnumerator != null)
                StopCoroutine(character.temporaryEnumerator);
            if (character.stateChangeEnumerator != null)
                StopCoroutine(character.stateChangeEnumerator);
            if (character.defaultMarksEnumerator != null)
                StopCoroutine(character.defaultMarksEnumerator);
        }



        /// <summary>
        /// Only a null test; the coroutines above call it after their wait.
        /// </summary>
        bool CheckCharacter(TCharacter character)
        {
            if (character == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads by build index in single mode, which replaces the loaded scenes; the manager
        /// persists because of DontDestroyOnLoad.
        /// </summary>
        public void LoadScene(int index)
        {
            SceneManager.LoadScene(index);
        }

        /// <summary>
        /// Returns default(T) for an unknown name or a non-numeric type. The stored value is
        /// converted to T.
        /// </summary>
        public static T GetVariable<T>(string varName, RequireStruct<T> ignore = null) where T : struct, IConvertible
        {
            // Lookup by exact Name over the database Variables; duplicate names resolve to the
            // first.
            var variable = Instance.database.Variables.Find(v => v.Name == varName);
            if (variable == null) return default;
            switch (variable.Type)
            {
                // Convert.ChangeType converts across numeric types. An Int of 7 read as float
                // gives 7f, and a Float of 2.5 read as int gives 2 because the conversion rounds
                // to even. A T that cannot take the value throws.
                case VariableType.Int: return (T)Convert.ChangeType(variable.IntValue, typeof(T));
                case VariableType.Bool: return (T)Convert.ChangeType(variable.BoolValue, typeof(T));
                case VariableType.Float: return (T)Convert.ChangeType(variable.FloatValue, typeof(T));
            }

            return default;
        }
        /// <summary>
        /// Unknown names are ignored silently, and String and Object variables are left untouched
        /// by this overload.
        /// </summary>
        public static void SetVariable<T>(string varName, T value, RequireStruct<T> ignore = null) where T : struct, IConvertible
        {
            var variable = Instance.database.Variables.Find(v => v.Name == varName);
            if (variable == null) return;
            switch (variable.Type)
            {
                case VariableType.Int: variable.IntValue = (int)Convert.ChangeType(value, typeof(int)); break;
                // bool.Parse reads value.ToString(), so only T = bool works here: true becomes
                // "True" and stores 1, while an int 1 becomes "1" and throws FormatException.
                case VariableType.Bool: variable.BoolIntValue = bool.Parse(value.ToString()) ? 1 : 0; break;
                case VariableType.Float: variable.FloatValue = (float)Convert.ChangeType(value, typeof(float)); break;
            }
        }
        /// <summary>
        /// Reads use as, so a stored value that is not a T comes back as null rather than throwing;
        /// Int and Float variables return default, which is null here.
        /// </summary>
        public static T GetVariable<T>(string varName, RequireClass<T> ignore = null) where T : class
        {
            var variable = Instance.database.Variables.Find(v => v.Name == varName);
            if (variable == null) return default;

            switch (variable.Type)
            {
                case VariableType.String: return variable.StringValue as T;
                case VariableType.Bool: return variable.BoolValue as T;
                case VariableType.Object: return variable.ObjectValue as T;
            }

            return default;
        }
        /// <summary>
        /// Each case stores the value cast with as, so a mismatched type stores null; Int and Float
        /// variables are left unchanged.
        /// </summary>
        public static void SetVariable<T>(string varName, T value, RequireClass<T> ignore = null) where T : class
        {
            var variable = Instance.database.Variables.Find(v => v.Name == varName);
            if (variable == null) return;

            switch (variable.Type)
            {
                case VariableType.String: variable.StringValue = value as string; break;
                // A null value throws here because ToString is called on it, while a string such
                // as "true" stores 1.
                case VariableType.Bool: variable.BoolIntValue = bool.Parse(value.ToString()) ? 1 : 0; break;
                case VariableType.Object: variable.ObjectValue = value as UnityEngine.Object; break;
            }
        }
    }
}

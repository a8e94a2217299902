/*
 * Holds one character's marks, derives the influence of each database state from them, and picks
 * the character's current state. Awake registers the component in TRIOManager.Instance.Characters,
 * takes the manager's database and syncs Variables. Start then either loads a save or raises the
 * first state events and starts loading default marks. Mark operations change Marks and call
 * RefreshData, which restarts a single WaitToRefresh pass on the manager; that pass resolves
 * suppression, timers and triggers, rebuilds stateAndMarkData and may change CurrentState. Most
 * events are raised on this character's private delegate and then on the manager's matching one,
 * while speech, eye and state-change calls are passed on to the IBehaviour components found in
 * children.
 */
using Sollaren.Behaviour;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sollaren
{
    /// <summary>
    /// DefaultExecutionOrder(-200) makes Unity run this component's event functions ahead of
    /// default-order (0) scripts, so characters are already registered with the manager when those
    /// scripts look them up.
    /// </summary>
    [AddComponentMenu("TRIO/TCharacter[TRIO Character]")]
    [DefaultExecutionOrder(-200)]
    public class TCharacter : MonoBehaviour
    {
        /// <summary>
        /// Key used by TryGetCharacter and by the manager's character list. Awake replaces it with
        /// a random number string when another registered character already holds the same value.
        /// </summary>
        [SerializeField]
        private string       _id = string.Empty;            public string ID => _id;
        /// <summary>
        /// When true and TRIOSaveSystem reports a save for this character, Start hands off to Load
        /// and skips the initial state events and default marks.
        /// </summary>
        [SerializeField]
        private bool LoadOnStart = true;

        /// <summary>
        /// Matched to states by Name in OnStateChanged. Out runs when a state is left and In when a
        /// state is entered; a state with no matching entry runs nothing.
        /// </summary>
        public TUnityEvent[]            Listeners;
        /// <summary>
        /// Per-character mark instances made by DuplicateMark. AddMark never adds a second entry
        /// whose name is already present, so the name lookups below find at most one mark from that
        /// path.
        /// </summary>
        private List<Mark>              _marks = new List<Mark>();   public List<Mark> Marks { get => _marks; set => _marks = value; }
        /// <summary>
        /// Re-added one by one through AddMark by ClearMarks; Start passes this character to the
        /// manager's ILoadDefaultMarks.
        /// </summary>
        public List<Mark>               DefaultMarks = new List<Mark>();
        /// <summary>
        /// One entry per database state, in database.States order. Awake seeds it, and each
        /// WaitToRefresh pass replaces the whole list; the old/new comparison there pairs entries
        /// by index, so both lists must follow that same order.
        /// </summary>
        private List<IReadData>         stateAndMarkData  = new List<IReadData>();
        public List<IState>             States     => database.States;
            /// <summary>
            /// Assigned from the manager in Awake. States, CurrentState and every mark and state
            /// lookup go through it, so none of them work before Awake has run with a manager
            /// present.
            /// </summary>
            public TRIODatabase         database;
        /// <summary>
        /// After a refresh this holds the unsuppressed trigger marks that reached their
        /// TriggerThreshold, highest influence first. Index 0 is the active trigger, and while the
        /// list is non-empty ChangeState does nothing.
        /// </summary>
        private List<Mark>              Triggers = new List<Mark>();
        public Mark                     CurrentTrigger => Triggers.Count > 0 ? Triggers[0] : null;
        /// <summary>
        /// These three handles point at coroutines started on TRIOManager.Instance, so they are
        /// stopped through the manager, never through this component.
        /// </summary>
        public Coroutine                stateChangeEnumerator;
        public Coroutine                temporaryEnumerator;
        public Coroutine                defaultMarksEnumerator;
        /// <summary>
        /// Last duration passed to TemporaryState; ResetTemporaryState sets it back to 0.
        /// </summary>
        public float                    temporaryDuration;
        [SerializeField]
        private int                     selectedState;
        /// <summary>
        /// True until the first accepted state assignment. While it is true, assigning the state
        /// that is already selected still raises the change events once; Awake sets it back to
        /// true.
        /// </summary>
        private bool                    firstRun = true;
        /// <summary>
        /// The getter indexes database.States with selectedState. The setter finds value with
        /// IndexOf, so only an instance contained in database.States is accepted, and a value that
        /// is not found is logged as an error and changes nothing. Each accepted change raises the
        /// local event first, then the manager's event with this character.
        /// </summary>
        public IState                   CurrentState
        {
            get => database.States[selectedState];
            protected set
            {
                int index = database.States.IndexOf(value);
                if (index != -1)
                {
                    // Read before selectedState changes, so both events receive the state being
                    // left.
                    IState oldState = database.States[selectedState];

                    if (oldState == value)
                    {
                        // Start assigns CurrentState to itself, and that assignment lands here on
                        // the first run, so the initial state gets its events and In listener
                        // exactly once; later same-state assignments only log a warning.
                        if (firstRun)
                        {
                            selectedState = index;
                            _onStateChanged?.Invoke(oldState, database.States[index]);
                            TRIOManager.Instance._onStateChanged?.Invoke(this, oldState, database.States[index]);
                            firstRun = false;
                            TRIOEditor.Log($"State is set to {value}.", TLog.Log, gameObject);
                        }
                        else
                        {
                            TRIOEditor.Log($"State is already setted to {value}. {TRIOEditor.Color(value, "red")}", TLog.Warning, gameObject);
                        }
                    }
                    else
                    {
                        // firstRun is cleared before the events run, so OnStateChanged fires In
                        // only through the old/new comparison and not a second time through its
                        // first-run branch.
                        selectedState      = index;
                        firstRun           = false;
                        _onStateChanged?.Invoke(oldState, database.States[index]);
                        TRIOManager.Instance._onStateChanged?.Invoke(this, oldState, database.States[index]);
                        TRIOEditor.Log($"State is set to {value} from {oldState.Name}.", TLog.Log, gameObject);
                    }

                }
                else
                {
                    TRIOEditor.Log($"Undefined state returned. {TRIOEditor.Color(value?.Name, "red")}", TLog.Error, gameObject);
                }
            }
        }
        /// <summary>
        /// Names that AddMark refuses, plus the entry "all", which refuses every new mark. AddMark
        /// only appends to it; RefreshBlockList rebuilds it from the current marks.
        /// </summary>
        private HashSet<string>         BlockList     = new HashSet<string>();
        /// <summary>
        /// Each private event here has a counterpart on TRIOManager.Instance that most raise sites
        /// call right after it, with this character added as the first argument. Outside code
        /// reaches these events through the Register/UnRegister pairs.
        /// </summary>
        private Action<Mark>            _onMark;
        private Action<Mark>            _onLoadMark;
        private Action<Mark>            _onSuppressMark;
        private Action<Mark>            _onReleasedMark;
        private Action<Mark, int>       _onMarkInfluenceChanged;
        private Action<Mark,Reason>     _onRemoveMark;
        private Action<Mark>            _onMarkTimeTick;
        private Action<IState, IState>  _onStateChanged;
        private Action<IState, int,int> _onStateInfluenceChanged;
        private Action<IState, Mark>    _onTriggerState;

        public List<Variable> Variables = new List<Variable>();

        [SerializeField]
        private List<IBehaviour> pBehaviours = new List<IBehaviour>();
        public List<IBehaviour> Behaviours => pBehaviours;

        private Coroutine refreshCoroutine;

        #region Defaults
        /// <summary>
        /// Meeting goes through ExecuteBehaviour, which needs isActiveAndEnabled; that is already
        /// true in OnEnable. The internal handlers are added here and removed in OnDisable, so
        /// re-enabling does not stack duplicate subscriptions.
        /// </summary>
        private void OnEnable()
        {
            ExecuteBehaviour<IBehaviour>((b) => { b.Meeting(this); });
            _onStateChanged         += OnStateChanged;
            _onStateInfluenceChanged+= OnStateInfluenceChanged;
            _onTriggerState         += OnTriggeredState;
            _onMark                 += OnMark;
            _onLoadMark             += OnLoadMark;
            _onRemoveMark           += OnRemoveMark;
            _onMarkInfluenceChanged += OnMarkInfluenceChanged;
            _onSuppressMark         += OnSuppressedMark;
            _onReleasedMark         += OnReleasedMark;
            _onMarkTimeTick         += OnMarkTimeTick;
            // Starts a refresh pass on the manager, so a character enabled again recomputes
            // suppression, triggers and state influences.
            RefreshData();
        }
        private void OnDisable()
        {
            // isActiveAndEnabled is already false here, so Goodbye goes to every behaviour
            // directly instead of through ExecuteBehaviour.
            foreach (IBehaviour b in Behaviours)
            {
                b.Goodbye();
            }
            // Removes the same handlers OnEnable added, keeping the pair balanced across
            // enable/disable cycles; handlers registered from outside stay subscribed.
            _onStateChanged         -= OnStateChanged;
            _onStateInfluenceChanged-= OnStateInfluenceChanged;
            _onTriggerState         -= OnTriggeredState;
            _onMark                 -= OnMark;
            _onLoadMark             -= OnLoadMark;
            _onRemoveMark           -= OnRemoveMark;
            _onMarkInfluenceChanged -= OnMarkInfluenceChanged;
            _onSuppressMark         -= OnSuppressedMark;
            _onReleasedMark         -= OnReleasedMark;
            _onMarkTimeTick         -= OnMarkTimeTick;
        }
        private void OnDestroy()
        {
            // The manager may already be gone when this object is destroyed; in that case there is
            // no list to remove the character from.
            if (TRIOManager.Instance == null) return;

            TRIOManager.Instance.DestroyCharacter(this);
        }
        #endregion
        #region Built-in
        private void Awake()
        {
            // The true argument includes inactive children. The Contains check keeps serialized
            // entries and found components from being listed twice.
            Component[] components = GetComponentsInChildren(typeof(IBehaviour), true);
            foreach (IBehaviour b in components)
            {
                if (!pBehaviours.Contains(b)) pBehaviours.Add(b);
            }
            // Without a manager, the character and each of its behaviours are disabled and nothing
            // is registered. Start repeats this check and logs the error.
            if (TRIOManager.Instance == null)
            {
                enabled = false;
                foreach (IBehaviour b in Behaviours)
                {
                    b.enabled = false;
                }
                return;
            }
            database = TRIOManager.Instance.database;
            // A duplicate ID is replaced rather than rejected. Random.Range with int arguments
            // excludes the upper bound, so the new ID is a string of 0 to 999998, such as "48213";
            // the character is added to the list in both branches.
            if (!TRIOManager.Instance.Characters.Exists((m) => m.ID == this.ID))
            {
                TRIOManager.Instance.Characters.Add(this);
            }
            else
            {
                int rnd = UnityEngine.Random.Range(0, 999999);
                string newID = rnd.ToString();
                TRIOEditor.Log($"TCharacter ID's must be unique. Please reID this TCharacter. {gameObject.name} Old ID: {ID} / New Generated ID: {newID}", TLog.Error, gameObject);
                _id = newID;
                TRIOManager.Instance.Characters.Add(this);
            }
            // Database variables are the template. A variable already on the character gets every
            // default value copied from the database, and a database variable it lacks is added as
            // a copy, so later changes to the copy do not touch the database entry.
            foreach (Variable dbVariable in database.Variables)
            {
                Variable existingVariable = Variables.Find((v) => v.Name == dbVariable.Name);

                if (existingVariable != null)
                {
                    // Update existing variable values
                    if (existingVariable.IntValue != dbVariable.IntValue)
                    {
                        existingVariable.IntValue = dbVariable.IntValue;
                    }
                    if (existingVariable.FloatValue != dbVariable.FloatValue)
                    {
                        existingVariable.FloatValue = dbVariable.FloatValue;
                    }
                    if (existingVariable.BoolIntValue != dbVariable.BoolIntValue)
                    {
                        existingVariable.BoolIntValue = dbVariable.BoolIntValue;
                    }
                    if (existingVariable.StringValue != dbVariable.StringValue)
                    {
                        existingVariable.StringValue = dbVariable.StringValue;
                    }
                    if (existingVariable.ObjectValue != dbVariable.ObjectValue)
                    {
                        existingVariable.ObjectValue = dbVariable.ObjectValue;
                    }
                    // A changed type clears Overrided, so GetVariable reads the freshly copied
                    // defaults. An unchanged type sets Overrided to true, so GetVariable reads
                    // that variable's override fields.
                    if (existingVariable.Type!= dbVariable.Type)
                    {
                        existingVariable.Type = dbVariable.Type;
                        existingVariable.Overrided = false;
                    }else
                        existingVariable.Overrided = true;
                }
                else
                {
                    // Add a copy of the new variable to your character's variable list
                    Variable variableCopy = new Variable(dbVariable);
                    variableCopy.Overrided = false;
                    Variables.Add(variableCopy);
                }
            }
            // Reset here so the CurrentState assignment in Start, or a later first assignment,
            // takes the first-run path.
            firstRun = true;
            stateAndMarkData.Clear();
            // Seeds one entry per state so GetStateInfluence and GetStateData have data before the
            // first refresh pass finishes.
            foreach (IState state in database.States)
            {
                stateAndMarkData.Add(new IReadData(state));
            }
        }
        private void Start()
        {
            // Repeats the Awake check with error logs for the character and each behaviour,
            // because Start runs even when Awake returned early.
            if (TRIOManager.Instance == null)
            {
                TRIOEditor.Log($"TRIO Manager not found.", TLog.Error, this);
                enabled = false;
                foreach (IBehaviour b in Behaviours)
                {
                    TRIOEditor.Log($"TRIO Manager not found", TLog.Error, b);
                    b.enabled = false;
                }
                return;
            }
            // The second if is the body of the first, so a save is looked up only when LoadOnStart
            // is true; after a successful Load, Start returns before any default state or marks
            // are applied.
            if(LoadOnStart)
            if (TRIOSaveSystem.SaveExist(this))
            {
                TRIOSaveSystem.Load(this);
                return;
            }
            // Self-assignment that works only because firstRun is still true: the setter finds the
            // same state and takes its first-run branch, raising the initial change events and the
            // In listener.
            CurrentState         = CurrentState;
            // Runs on the manager, and the handle is kept in defaultMarksEnumerator.
            defaultMarksEnumerator = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.ILoadDefaultMarks(this));
        }
        private void OnMarkInfluenceChanged(Mark mark, int changedInfluence)
        {
            TRIOEditor.Log($"{mark.Class} Influence Changed. {mark.Name} Influence: {mark.Influence} Changed Influence: {changedInfluence}", TLog.Log, this);
            // Runs every Console entry of the mark whose condition is InfluenceChanged,
            // immediately and with the default Removed reason.
            ConsoleRun(mark, Console.CommandCondition.InfluenceChanged);
        }
        private void OnRemoveMark(Mark mark,Reason reason)
        {
            TRIOEditor.Log($"{mark.Class} is disappeared. {mark.Name} (reason: {reason})", TLog.Log, this);
            // Passes the removal reason through, so console commands see Spent, Removed or Reload.
            ConsoleRun(mark, Console.CommandCondition.Removed, reason);
        }
        /// <summary>
        /// Achieved commands are delayed by StartRUN to the end of the frame. The coroutine is
        /// started on this component, not the manager, so it ends with this object.
        /// </summary>
        private void OnMark(Mark mark)
        {
            TRIOEditor.Log($"New {mark.Class} achieved. {mark.Name}({mark.Influence})", TLog.Log, this);
            StartCoroutine(StartRUN(mark, Console.CommandCondition.Achieved));
        }

        private void OnLoadMark(Mark mark)
        {
            TRIOEditor.Log($"{mark.Class} is loaded {mark.Name} Influence: {mark.Influence}", TLog.Log, this);
            // Load commands are delayed to the end of the frame, like Achieved.
            StartCoroutine(StartRUN(mark, Console.CommandCondition.Load));
        }
        private void OnSuppressedMark(Mark mark)
        {
            TRIOEditor.Log($"{ mark.Name} Suppressed.", TLog.Log, this);
            ConsoleRun(mark, Console.CommandCondition.Suppressed);
        }
        private void OnReleasedMark(Mark mark)
        {
            TRIOEditor.Log($"{mark.Name} no more suppressed.", TLog.Log, this);
            ConsoleRun(mark, Console.CommandCondition.Released);
        }
        private void OnMarkTimeTick(Mark mark)
        {

        }
        private void OnStateInfluenceChanged(IState state, int influence, int oldInfluence)
        {
            TRIOEditor.Log($"{state.Name}({state.Class}) Influence Changed. New Influence: {influence}", TLog.Log, this);
        }
        /// <summary>
        /// Runs first among the handlers that OnEnable subscribed to _onStateChanged. ChangeState
        /// goes to every behaviour before the listeners run.
        /// </summary>
        private void OnStateChanged(IState oldState, IState newState)
        {
            // Call state change event on all behaviours
            ExecuteBehaviour<IBehaviour>((b) => { b.ChangeState(newState); });
            
            // Get listeners
            TUnityEvent oldStateListener = Array.Find(Listeners, e => e.Name == (string)oldState);
            TUnityEvent newStateListener = Array.Find(Listeners, e => e.Name == (string)newState);

            // Is states are not the same
            if (oldState != newState)
            {
                // Run state out and in events
                if (oldStateListener.Name != null)
                    oldStateListener.Out?.Invoke();
                if (newStateListener.Name != null)
                    newStateListener.In?.Invoke();
               
            }
            // During the first assignment of the already selected state, old and new are equal, so
            // the block above skips and this branch alone fires In. On a different-state first
            // change, firstRun is already false here.
            if (firstRun)
            {
                // Run state in events - if this is the first run
                if (newStateListener.Name != null)
                    newStateListener.In?.Invoke();
            }
        }
        /// <summary>
        /// Runs the Trigger console commands of the mark that caused the switch in WaitToRefresh.
        /// </summary>
        private void OnTriggeredState(IState triggeredState, Mark trigger)
        {
            TRIOEditor.Log($"{triggeredState} is Triggered by {trigger}", TLog.Log, this);
            ConsoleRun(trigger, Console.CommandCondition.Trigger);
        }
        #endregion

        #region State Methods
        /// <summary>
        /// Change State Normally / With Delay
        /// </summary>
        /// <param name="stateName"></param>
        /// <param name="delay"></param>
        public void ChangeState(string stateName, float delay = 0f)
        {

            // Stops any pending delayed change on the manager before deciding, so even a call that
            // returns early cancels the earlier request.
            if (stateChangeEnumerator != null)
            {
                TRIOManager.Instance.StopCoroutine(stateChangeEnumerator);
            }
            // An active trigger owns the state, so manual changes are dropped until no trigger
            // remains.
            if (Triggers.Count > 0)
            {
                    return;
            }

            // The change runs through the manager's IStateChange coroutine, which receives the
            // delay.
            stateChangeEnumerator = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.IStateChange(this, stateName, delay));
        }
        [Obsolete("Instead of; Use the ChangeState Method.")]
        public void SetState(string stateName)
        {
            // Assigns directly, skipping the trigger check and the delay that ChangeState applies.
            CurrentState = database.stringToState(stateName);
        }
        /// <summary>
        /// Change State For Some Seconds
        /// <para>This will destroy any other state change coroutine</para>
        /// </summary>
        /// <param name="stateName"></param>
        /// <param name="duration"></param>
        public void TemporaryState(string stateName, float duration = 1f)
        {
            // Only an earlier temporary coroutine is stopped here; a pending stateChangeEnumerator
            // keeps running.
            if (temporaryEnumerator != null)
            {
                TRIOManager.Instance.StopCoroutine(temporaryEnumerator);
            }

            // Set immediately and without the trigger check. While temporaryEnumerator is
            // non-null, WaitToRefresh does not move the state to a trigger or back to the default.
            CurrentState = database.stringToState(stateName);
            // Stored before the coroutine starts and cleared again by ResetTemporaryState.
            temporaryDuration   = duration;
            temporaryEnumerator = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.ITemporaryState(this, duration));
        }
        #endregion

        #region MarkMethods
        /// <summary>
        /// Add New Mark
        /// <para>Startup Influence is optional</para>
        /// </summary>
        /// <param name="markName"></param>
        /// <param name="startupInfluence"></param>
        /// <returns></returns> 
        public Mark AddMark(string markName,int startupInfluence = -1)
        {
            // An existing mark is never duplicated. A Fixed mark comes back unchanged, and a
            // Stackable mark gains one BaseInfluence step. Any other influence type also returns
            // the existing mark unchanged, and startupInfluence is ignored for marks already
            // present.
            if (TryGetMark(markName, out Mark mark))
            {
                if (mark.InfluenceType == InfluenceType.Fixed) { return mark; }

                else if(mark.InfluenceType == InfluenceType.Stackable)
                {
                    // The cap is checked before adding. For example, Influence 4, BaseInfluence 2
                    // and MaxInfluence 6 gives 6, and the next call returns at once because 6 >=
                    // 6; Influence 5 with the same values gives 7.
                    if (mark.Influence >= mark.MaxInfluence) return mark;
                    mark.db_i_nfluence(mark.Influence + mark.BaseInfluence, true);

                    // Each timer of a restacked mark is stopped and started again, and
                    // RemainingTime is set back to the full Duration, so stacking extends the
                    // mark's life.
                    if (mark.Duration != -1)//mark have timer
                    {
                        if (mark.LifeTimeCoroutine != null)
                            TRIOManager.Instance.StopCoroutine(mark.LifeTimeCoroutine);
                        mark.RemainingTime         = mark.Duration;
                        mark.LifeTimeCoroutine     = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.ForgotMark(this, mark));
                    }
                    if (mark.IncreaseTimer != -1)
                    {
                        if (mark.IncreaseCoroutine != null)
                            TRIOManager.Instance.StopCoroutine(mark.IncreaseCoroutine);
                        mark.IncreaseCoroutine     = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.IIncreaseMarkInfluence(this, mark));
                    }
                    if (mark.DecreaseTimer != -1)
                    {
                        if (mark.DecreaseCoroutine != null)
                            TRIOManager.Instance.StopCoroutine(mark.DecreaseCoroutine);
                        mark.DecreaseCoroutine     = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.IDecreaseMarkInfluence(this, mark));
                    }
                    // The reported change is the BaseInfluence step, not the new total.
                    _onMarkInfluenceChanged?.Invoke(mark, mark.BaseInfluence);
                    TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, mark.BaseInfluence);
                    return mark;
                }
                return mark;
            }
            // Unknown names fall through to the error log below. A database template is checked
            // against the block list and copied before any changes, so the database mark itself is
            // never modified.
            if (database.TryGetMark(markName,out mark))
            {
                // The "all" entry blocks every new mark; a blocked add returns null and raises no
                // event.
                if(BlockList.Contains(mark) || BlockList.Contains("all")) return null;

                mark = DuplicateMark(mark);

                // -1 keeps the influence copied from the template; any other value replaces it.
                if (startupInfluence != -1)
                    mark.db_i_nfluence(startupInfluence, false);
                this.Marks.Add(mark);

                // Blocks from this mark apply at once. RefreshBlockList may later drop them if the
                // mark becomes suppressed without KeepBlockingWhileSuppressed.
                foreach (string block in mark.BlockedMarks)
                {
                    BlockList.Add(block);
                }

                if (mark.Duration != -1)//mark have timer
                {
                    mark.RemainingTime         = mark.Duration;
                    mark.LifeTimeCoroutine     = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.ForgotMark(this, mark));
                }
                // Increase and decrease timers start only while active and enabled. WaitToRefresh
                // starts any timer whose coroutine is still null, so a mark added while disabled
                // gets its timers on the next refresh.
                if (mark.IncreaseTimer != -1 && isActiveAndEnabled)
                {
                    mark.IncreaseCoroutine     = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.IIncreaseMarkInfluence(this,mark));
                }
                if (mark.DecreaseTimer != -1 && isActiveAndEnabled)
                {
                    mark.DecreaseCoroutine     = TRIOManager.Instance.StartCoroutine(TRIOManager.Instance.IDecreaseMarkInfluence(this, mark));
                }
                // The refresh is deferred, so the Achieved and influence events below run before
                // state influences and triggers reflect the new mark.
                RefreshData();
                _onMark?.Invoke(mark);
                TRIOManager.Instance._onMark?.Invoke(this, mark);
                // For a new mark the reported change equals its full influence.
                _onMarkInfluenceChanged?.Invoke(mark, mark.Influence);
                TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, mark.Influence);
                return mark;

            }
            TRIOEditor.Log($"Invalid mark name. {this.name}(!{markName})", TLog.Error, this);
            return null;
        }

        /// <summary>
        /// Decrease Mark Influence, Also Removes When Influence = Base Influence
        /// </summary>
        /// <param name="markName"></param>
        public void DecreaseMarkInfluence(string markName)
        {
            if (TryGetMark(markName,out Mark mark))
            {
                if(mark.InfluenceType == InfluenceType.Fixed) return;

                // Removal happens when one step would reach zero or below. Influence 3 with
                // BaseInfluence 3 gives 0, so the mark is removed as Spent with no influence
                // event; Influence 5 with BaseInfluence 2 becomes 3 and reports -2.
                if (mark.Influence - mark.BaseInfluence <= 0)
                {
                    RemoveMark(mark, Reason.Spent);
                    return;
                }
                else
                    mark.db_i_nfluence(mark.Influence - mark.BaseInfluence, true);
                _onMarkInfluenceChanged?.Invoke(mark, -mark.BaseInfluence);
                TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, -mark.BaseInfluence);
                return;
            }
        }
        /// <summary>
        /// Decrease Mark Influence, Also Removes When Influence = Base Influence
        /// </summary>
        /// <param name="markName"></param>
        public void DecreaseMarkInfluence(string markName, int influence)
        {
            // Only the size counts, so passing -4 or 4 both subtract 4.
            influence = Mathf.Abs(influence);
            if (TryGetMark(markName, out Mark mark))
            {
                if (mark.InfluenceType == InfluenceType.Fixed) return;

                if (mark.Influence - influence <= 0)
                {
                    RemoveMark(mark, Reason.Spent);
                    return;
                }
                else
                    mark.db_i_nfluence(mark.Influence -influence, true);
                _onMarkInfluenceChanged?.Invoke(mark, -influence);
                TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, -influence);
                return;
            }
        }
        /// <summary>
        /// Increase Mark Influence
        /// </summary>
        /// <param name="markName"></param>
        /// <param name="influence"></param>
        public void AddMarkInfluence(string markName,int influence)
        {
            // Zero is a no-op. A positive amount is ignored once the cap is reached, but a
            // negative amount still applies.
            if(influence == 0) return;

            if (TryGetMark(markName, out Mark mark))
            {
                if (mark.InfluenceType == InfluenceType.Fixed) return;

                if (mark.Influence >= mark.MaxInfluence && influence > 0)
                    return;
                int validateInfluence = mark.Influence;
                validateInfluence += influence;

                // For example, Influence 2 plus -5 gives -3, so the mark is removed as Spent; 2
                // plus 3 gives 5 and reports +3. A positive amount is not clamped, so 5 with a cap
                // of 6 plus 4 becomes 9.
                if (validateInfluence <= 0)
                {
                    RemoveMark(mark, Reason.Spent);
                    return;
                }
                else
                    mark.db_i_nfluence(validateInfluence, true);
                _onMarkInfluenceChanged?.Invoke(mark,influence);
                TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, influence);
            }
        }
        /// <summary>
        /// Set Direct Mark Influence
        /// </summary>
        /// <param name="mark"></param>
        /// <param name="influence"></param>
        public void SetMarkInfluence(Mark mark,int influence)
        {
            // Works on the passed instance without checking that it belongs to Marks.
            if(mark.InfluenceType == InfluenceType.Fixed) return;

            // Any value below 1 removes the mark, even if it is Fixed, because this check
            // comes before the type check in the string overload.
            if(influence < 1)
            {
                RemoveMark(mark, Reason.Spent);
                return;
            }
            mark.db_i_nfluence(influence, true);
            // These events carry the new total, not a change amount as the add and decrease paths
            // do.
            _onMarkInfluenceChanged?.Invoke(mark, mark.Influence);
            TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, mark.Influence);
        }
        /// <summary>
        /// Set Direct Mark Influence
        /// </summary>
        /// <param name="markName"></param>
        /// <param name="influence"></param>
        public void SetMarkInfluence(string markName, int influence)
        {
            // The removal check comes before the lookup; an unknown name then simply returns false
            // from RemoveMark.
            if (influence < 1)
            {
                RemoveMark(markName, Reason.Spent);
                return;
            }
            if (TryGetMark(markName, out Mark mark))
            {
                if (mark.InfluenceType == InfluenceType.Fixed) return;

                mark.db_i_nfluence(influence, true);

                _onMarkInfluenceChanged?.Invoke(mark, mark.Influence);
                TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, mark.Influence);
            }
        }
        public void AddMarkInfluence(Mark mark, int influence)
        {
            if (influence == 0||mark.InfluenceType == InfluenceType.Fixed) return;

            if (mark.Influence >= mark.MaxInfluence && influence > 0)
                return;

            int validateInfluence = mark.Influence;
            validateInfluence += influence;

            if (validateInfluence <= 0)
            {
                RemoveMark(mark, Reason.Spent);
                return;
            }
            else
                mark.db_i_nfluence(validateInfluence, true);
            _onMarkInfluenceChanged?.Invoke(mark, influence);
            TRIOManager.Instance._onMarkInfluenceChanged?.Invoke(this, mark, influence);
        }
        /// <summary>
        /// Remove Mark
        /// </summary>
        /// <param name="markName"></param>
        public bool RemoveMark(string markName,Reason reason = Reason.Removed)
        {
            // Returns false and raises nothing when no mark has that name.
            if(TryGetMark(markName,out Mark mark))
            {
                // Releases the marks this one suppressed while it is still in Marks. The data
                // refresh then starts, and the block list is rebuilt without this mark's blocks.
                ClearSuppress(mark);
                Marks.Remove(mark);
                RefreshData();
                RefreshBlockList();
                _onRemoveMark?.Invoke(mark, reason);
                TRIOManager.Instance._onRemoveMark?.Invoke(this, mark, reason);
                // Called last, so remove handlers still see the mark before KillMe runs.
                mark.KillMe();
                return true;
            }
            return false;
        }

        public bool TryGetMark(string markName,out Mark mark)
        {
            // Exact, case-sensitive name match on the first mark found.
            mark = Marks.Find((e) => e.Name == markName);
            return mark != null;
        }
        public Mark GetMark(string markName)
        {
            return Marks.Find((e) => e.Name == markName);
        }
        /// <summary>
        /// If the mark name contains any suppressed marks, will return false
        /// </summary>
        /// <param name="markName"></param>
        /// <returns></returns>
        public bool Marked(string markName,bool containsSuppressed = false)
        {
            // By default a suppressed mark counts as not present.
            if (containsSuppressed)
                return Marks.Exists((f) => f.Name == markName);

            return Marks.Exists((f) => f.Name == markName && !f.Suppressed);
        }

        /// <summary>
        /// This is seriously not the real influence unless this TCharacter has a state named stateName.
        /// </summary>
        /// <param name="stateName"></param>
        /// <returns></returns>
        public int GetStateInfluence(string stateName)
        {
            // Returns 0 when there is no state data, -1 when no state has that name, and otherwise
            // the influence stored by the last refresh pass.
            if (stateAndMarkData.Count < 1) return 0;

            IReadData state = stateAndMarkData.Find((e) => e.State.Name == stateName);
            if (state == null) return -1;

            return state.Influence;
        }
        public void ClearMarks()
        {
            // Only local remove events are raised here: no manager events, no ClearSuppress, no
            // KillMe and no RefreshData for the removed marks.
            foreach (Mark t in Marks)
            {
                _onRemoveMark?.Invoke(t, Reason.Removed);
            }
            this.Marks.Clear();
            foreach (Mark mark in DefaultMarks)
            {
                AddMark(mark, -1);
            }
            // Runs after the defaults are re-added, so during those AddMark calls the block list
            // still holds entries from the marks just cleared.
            RefreshBlockList();
        }
        /// <summary>
        /// This will remove all marks and destroy TCharacter
        /// <para>Then reload save file and recreate the TCharacter</para>
        /// </summary>
        public void ReloadSave()
        {
            // Only events are raised here and the removed marks' triggers dropped. Destroying and
            // recreating the character is left to the manager.
            foreach (Mark t in Marks)
            {
                _onRemoveMark?.Invoke(t, Reason.Reload);
            }
            TRIOManager.Instance.DestroyCharacter(this, true);
            Triggers.Clear();
        }
        #endregion

        #region ContextMenus
        [ContextMenu("Remove Save")]
        private void RemoveSave()
        {
            // Editor context-menu action that deletes this character's save through
            // TRIOSaveSystem.
            TRIOSaveSystem.RemoveSave(this);
            TRIOEditor.Log($"Save data removed.", TLog.Log, this);
        }

        [ContextMenu("Select Eye Behaviour")]
        private void SelectEye()
        {

        }
        [ContextMenu("Select Talk Behaviour")]
        private void SelectTalk()
        {

        }

        #endregion

        /// <summary>
        /// Builds a per-character copy of a database mark. The name lists are copied into new lists
        /// so edits on this character leave the template's lists alone. The Console entries are
        /// placed in a new list, but they are the same Console objects as the template's.
        /// </summary>
        private Mark DuplicateMark(Mark mark)
        {
            List<string>            positives      = new List<string>();
            List<string>            negatives      = new List<string>();
            List<string>            suppresses     = new List<string>();
            List<string>            blockeds       = new List<string>();
            List<Console>           Consoles       = new List<Console>();

            foreach (string state in mark.PositiveStates)
            {
                positives.Add(state);
            }
            foreach (string state in mark.NegativeStates)
            {
                negatives.Add(state);
            }
            foreach (string name in mark.SuppressedMarks)
            {
                suppresses.Add(name);
            }
            foreach (string name in mark.BlockedMarks)
            {
                blockeds.Add(name);
            }
            foreach(Console cmd in mark.Console)
            {
                Consoles.Add(cmd);
            }
            // The mark is built with this character passed to its constructor. Its influence is
            // then set from the template with the false flag, unlike the true flag the
            // influence-changing methods pass.
            Mark newMark = new Mark(mark.Icon,
                                    mark.Name,
                                    mark.Description,
                                    mark.Class,
                                    mark.BaseInfluence,
                                    mark.Duration,
                                    mark.IncreaseTimer,
                                    mark.DecreaseTimer,
                                    mark.Trigger,
                                    mark.TriggerState,
                                    mark.TriggerThreshold,
                                    mark.MaxInfluence,
                                    mark.InfluenceType,
                                    positives,
                                    negatives,
                                    suppresses,
                                    blockeds,
                                    mark.NegativeMultiplierValue,
                                    mark.PositiveMultiplierValue,
                                    mark.UniqueID,
                                    this,
                                    Consoles);
            newMark.KeepBlockingWhileSuppressed = mark.KeepBlockingWhileSuppressed;
            newMark.db_d_efault(mark);
            newMark.db_i_nfluence(mark.Influence, false);
            return newMark;
        }
        public void Suppress(string markName, bool suppressed, string suppressor)
        {
            // Unknown names are ignored. The suppressed or released event fires only on a real
            // transition, and RefreshData runs in both paths.
            if (TryGetMark(markName, out Mark mark))
            {
                bool oldSuppress = mark.Suppressed;
                mark.db_s_uppress(suppressed, suppressor);

                // Events fire only on a transition. Suppressing an already suppressed mark raises
                // nothing.
                if (suppressed && !oldSuppress)
                {
                    _onSuppressMark?.Invoke(mark);
                    TRIOManager.Instance._onSuppressMark?.Invoke(this, mark);
                    RefreshData();
                    return;
                }
                else if (oldSuppress && !mark.Suppressed)
                {
                    // Checked against mark.Suppressed after the call, so a release that leaves
                    // other suppressors in place raises no event.
                    _onReleasedMark?.Invoke(mark);
                    TRIOManager.Instance._onReleasedMark?.Invoke(this, mark);
                }
                RefreshData();
            }
        }
        private void ClearSuppress(Mark mark)
        {
            // Does nothing for a mark that suppresses no others.
            if(mark.SuppressedMarks.Count < 1) { return; }

            foreach (var markName in mark.SuppressedMarks)
            {
                if (TryGetMark(markName,out Mark _mark))
                {
                    bool oldValue = _mark.Suppressed;
                    _mark.db_s_uppress(false, mark.Name);
                    // The released event fires only when this was the last suppressor and the mark
                    // had been suppressed.
                    if (_mark.Suppressors.Count < 1)
                    {
                        if (oldValue)
                        {
                            _onReleasedMark?.Invoke(_mark);
                            TRIOManager.Instance._onReleasedMark?.Invoke(this, _mark);
                        }
                    }
                    else if (oldValue)
                    {
                        // Other suppressors remain, so the mark is suppressed again with a null
                        // suppressor argument.
                        _mark.db_s_uppress(true, null);
                    }
                }
            }
        }
        public void RefreshBlockList()
        {
            // Rebuilt from scratch each time, so blocks from removed marks disappear.
            BlockList.Clear();
            foreach (Mark mark in Marks)
            {
                // A suppressed mark keeps contributing its blocks only with
                // KeepBlockingWhileSuppressed. The single | evaluates both sides but gives the
                // same result as || for bool.
                if (!mark.Suppressed | mark.KeepBlockingWhileSuppressed)
                {
                    foreach (string block in mark.BlockedMarks)
                    {
                        BlockList.Add(block);
                    }
                }
            }
        }
        private IEnumerator WaitToRefresh(bool isLoading)
        {
                // Waits at least one frame. Because RefreshData stops the pending pass before
                // starting a new one, several mark changes in one frame collapse into a single
                // pass.
                yield return new WaitForSecondsRealtime(0.0001f);
            // Strongest marks are handled first, both in the suppression pass and in the order
            // triggers are collected.
            var orderedMarks = Marks.OrderByDescending((e)=>e.Influence);
            // Remembers whether a trigger was active before this pass, so the state can return to
            // the default when the last trigger goes away.
            bool triggererBefore = false;
            if (Triggers.Count > 0)
            {
                triggererBefore = true;
            }
            Triggers.Clear();
            foreach (Mark selectedMark in orderedMarks)
            {
                // For each mark the selected mark names as suppressible, missing marks are
                // skipped, as are marks for which mark > selectedMark holds.
                foreach (var markName in selectedMark.SuppressedMarks)
                {
                    if (!TryGetMark(markName,out Mark mark))
                    {
                        continue;
                    }else if (mark > selectedMark)
                    {
                        continue;
                    }
                    // A selected mark that is itself suppressed can be released here by the very
                    // mark it names.
                    if (selectedMark.Suppressed && !mark.Suppressed &&selectedMark > mark)
                    {
                        selectedMark.db_s_uppress(false, mark.Name);
                        _onReleasedMark?.Invoke(selectedMark);
                        TRIOManager.Instance._onReleasedMark?.Invoke(this,selectedMark);
                    }
                    bool oldValue = mark.Suppressed;
                    // A suppressed mark stops suppressing the others. The released event fires
                    // only when no suppressors remain and the mark had been suppressed; otherwise
                    // it is suppressed again.
                    if (selectedMark.Suppressed)
                    {
                        mark.db_s_uppress(false, selectedMark.Name);
                        if(mark.Suppressors.Count < 1)
                        {
                            if (oldValue)
                            {
                                _onReleasedMark?.Invoke(mark);
                                TRIOManager.Instance._onReleasedMark?.Invoke(this,mark);
                            }
                        }else if (oldValue)
                        {
                            mark.db_s_uppress(true, null);
                        }
                    }
                    else {
                        // An unsuppressed mark adds itself as a suppressor of the named mark.
                        mark.db_s_uppress(true, selectedMark.Name);
                        // The event fires only outside loading, for a mark that was not suppressed
                        // before and now has a single suppressor, so a second suppressor raises
                        // nothing.
                        if (!isLoading && mark.Suppressors.Count < 2 && !oldValue)
                        {
                            _onSuppressMark?.Invoke(mark);
                            TRIOManager.Instance._onSuppressMark?.Invoke(this,mark);
                        }
                    }
                }
                
                TRIOManager trioManager = TRIOManager.Instance;
                // Starts only the timers whose coroutine handle is still null, which covers marks
                // added while disabled or loaded from a save.
                if (selectedMark.Duration != -1 && selectedMark.LifeTimeCoroutine == null) // mark has a timer and not already set a LifetTimerCoroutine
                {
                    selectedMark.LifeTimeCoroutine   = trioManager.StartCoroutine(trioManager.ForgotMark(this, selectedMark));
                }
                if (selectedMark.IncreaseTimer != -1 && selectedMark.IncreaseCoroutine == null)
                {
                    selectedMark.IncreaseCoroutine   = trioManager.StartCoroutine(trioManager.IIncreaseMarkInfluence(this, selectedMark));
                }
                if (selectedMark.DecreaseTimer != -1 && selectedMark.DecreaseCoroutine == null)
                {
                    selectedMark.DecreaseCoroutine   = trioManager.StartCoroutine(trioManager.IDecreaseMarkInfluence(this, selectedMark));
                }
                // During a load every mark raises the load event, local first and then the
                // manager's.
                if (isLoading)
                {
                    _onLoadMark?.Invoke(selectedMark);
                    trioManager._onLoadMark?.Invoke(this,selectedMark);
                }
                // Every mark with Trigger set is collected here; suppression and threshold are
                // filtered out after the loop.
                if (selectedMark.Trigger)
                {
                    Triggers.Add(selectedMark);
                }
            }
            // Built from fresh entries, so nothing carries over from the previous pass except
            // through the comparison below.
            List<IReadData> newData     = new List<IReadData>();
            foreach (IState state in database.States)
            {
                newData.Add(new IReadData(state));
            }
            foreach (Mark mark in Marks)
            {
                foreach (string posState in mark.PositiveStates)
                {
                    IReadData _state = newData.Find((f) => f.State.Name == posState);
                    if (_state != null)
                    {
                        // A suppressed mark adds no influence but is still recorded against the
                        // state. The IMarkData takes the state's running total after this mark, so
                        // two unsuppressed marks adding 2 and then 3 are stored with totals 2 and
                        // 5 higher than the starting value.
                        if (!mark.Suppressed)
                            _state.Influence += mark.PositiveInfluence;
                        _state.Marks.Add(new IMarkData(mark, _state.Influence));
                    }
                }
                foreach (string negState in mark.NegativeStates)
                {
                    IReadData _state = newData.Find((f) => f.State.Name == negState);
                    if (_state != null)
                    {
                        if (!mark.Suppressed)
                            _state.Influence += mark.NegativeInfluence;
                        _state.Marks.Add(new IMarkData(mark, _state.Influence));
                    }
                }
            }

            List<IReadData> oldData = stateAndMarkData;
            stateAndMarkData = newData;
            // Old and new entries are paired by index, since both were built from database.States
            // in the same order; only states whose influence differs raise events.
            for(int i = 0; i < oldData.Count; i++)
            {
                if (oldData[i].Influence != newData[i].Influence)
                {
                    _onStateInfluenceChanged?.Invoke(newData[i].State,newData[i].Influence, oldData[i].Influence);
                    TRIOManager.Instance._onStateInfluenceChanged?.Invoke(this,newData[i].State, newData[i].Influence, oldData[i].Influence);
                }
            }
            oldData = null;
            // Drops suppressed triggers and those below threshold, then sorts by influence. For
            // example, X with influence 4 and threshold 5 is dropped, while Y with influence 7 and
            // threshold 3 stays and becomes CurrentTrigger.
            Triggers = Triggers.OrderByDescending((t)=>t.Influence).Where((x)=> !x.Suppressed && x.Influence >= x.TriggerThreshold).ToList();
            if (Triggers.Count > 0)
            {
                // A running temporary state takes priority, and the state changes only when the
                // top trigger targets a different state.
                if (temporaryEnumerator == null)
                {
                    if (CurrentState.Name != Triggers[0].TriggerState)
                    {
                        IState triggeredState = database.stringToState(Triggers[0].TriggerState);
                        CurrentState      = triggeredState;
                        _onTriggerState?.Invoke(triggeredState, Triggers[0]);
                        TRIOManager.Instance._onTriggeredState?.Invoke(this, triggeredState, Triggers[0]);
                    }
                }
            }
            else if (triggererBefore)
            {
                // When the last trigger disappears, the state returns to TRIOManager.DefaultState
                // unless a temporary state is running.
                if(temporaryEnumerator == null)
                CurrentState = TRIOManager.DefaultState;


            }
        }
        public void RefreshData(bool isLoading = false)
        {
            // Stopping the pending pass makes the newest call win, and its isLoading flag is the
            // one that counts.
            if (refreshCoroutine != null)
            {
                TRIOManager.Instance.StopCoroutine(refreshCoroutine);
                refreshCoroutine = null;
            }
            // The pass runs on the manager, not on this component, so it is not tied to this
            // component's coroutines.
            refreshCoroutine = TRIOManager.Instance.StartCoroutine(WaitToRefresh(isLoading));
        }

        //check triggers
        public bool Triggered(string state)
        {
            // True only when the top trigger targets the given state name.
            return Triggers.Count > 0 && Triggers[0].TriggerState == state;
        }

        /// <summary>
        /// The copies take the stored influence, and they share the Marks list with the live data.
        /// </summary>
        public IReadData[] GetStateData()
        {
            // Entries follow the order of the last refresh pass, which is database.States order.
            IReadData[] stateData =new IReadData[stateAndMarkData.Count];
            int i            = 0;
            foreach (IReadData read in stateAndMarkData)
            {
                IReadData newRead = new IReadData(read.State);
                newRead.Influence = read.Influence;
                newRead.Marks     = read.Marks;
                stateData[i++] = newRead;
            }
            return stateData;
        }

        /// <summary>
        /// Enjoy!
        /// </summary>
        /// <param name="text"></param>
        /// <param name="clip"></param>
        /// <param name="immediately"></param>
        /// <param name="mode"></param>
        public void Speak(string text, AudioClip clip, bool immediately = false, AudioMode mode = AudioMode._3D)
        {
            // Goes to every TTalk behaviour found; nothing happens while this component is
            // inactive or disabled.
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(text, immediately, clip, true, mode);
            });
        }
        /// <summary>
        /// Enjoy!
        /// </summary>
        /// <param name="source"></param>
        /// <param name="text"></param>
        /// <param name="immediately"></param>
        public void Speak(string text, AudioSource source, bool immediately = false)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(text, immediately, source, true);
            });
        }
        /// <summary>
        /// Enjoy!
        /// </summary>
        /// <param name="line"></param>
        public void SpeakLine(string line)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                // The text comes from the manager's Line lookup by name.
                b.Speak(TRIOManager.Line(line));
            });
        }
        /// <summary>
        /// Enjoy!
        /// </summary>
        public void SpeakLineRandom()
        {
            // Speaks the Content of a line chosen by the manager through the plain text overload.
            Speak(TRIOManager.Line_rnd().Content);
        }
        /// <summary>
        /// Enjoy!
        /// </summary>
        /// <param name="keyword"></param>
        public void SpeakLineRandom(string keyword)
        {
            // Collects the names of all manager lines that contain the keyword, using
            // case-sensitive matching.
            string[] lines = new string[0];
            foreach (Line line in TRIOManager.Instance.Lines)
            {
                if (line.Name.Contains(keyword))
                {
                    lines = TRIOUtils.AddArray(lines, line.Name);
                }
            }
            // Random.Range with int arguments excludes the upper bound, so the index is always
            // valid; nothing is spoken when no name matches.
            if (lines.Length > 0)
                SpeakLine(TRIOManager.Line(lines[UnityEngine.Random.Range(0, lines.Length)]).Name);
        }
        /// <summary>
        /// Enjoy!
        /// </summary>
        /// <param name="sequence"></param>
        public void StartSequence(string sequence)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                // The sequence is fetched from the manager by name and handed to every TTalk.
                b.Speak(TRIOManager.Seq(sequence));
            });
        }
        // Overloaded Speak methods
        public void Speak(AudioClip clip, string text, bool immediately = false, AudioMode mode = AudioMode._3D)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(text, immediately, clip, true, mode);
            });
        }

        public void Speak(AudioClip clip, bool immediately = false, AudioMode mode = AudioMode._3D)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(string.Empty, immediately, clip, true, mode);
            });
        }

        public void Speak(AudioSource source, string text, bool immediately = false)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(text, immediately, source, true);
            });
        }

        public void Speak(AudioSource source, bool immediately = false)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(string.Empty, immediately, source, true);
            });
        }

        public void Speak(string text, bool immediately = false)
        {
            ExecuteBehaviour<TTalk>((b) =>
            {
                b.Speak(text, immediately);
            });
        }
        /// <summary>
        /// Returns false if Talk behaviour is not attached(or enabled) on this character.
        /// </summary>
        public bool IsSpeaking
        {
            get
            {
                // Reads only the first TTalk found, even when several are attached.
                if (!isActiveAndEnabled || GetBehaviour<TTalk>() == null) return false;
                return GetBehaviour<TTalk>().IsSpeaking;
            }
        }
        /// <summary>
        /// Returns 0 if Talk behaviour is not attached(or enabled) on this character.
        /// </summary>
        public int PendingSpeaks
        {
            get
            {
                if (!isActiveAndEnabled || GetBehaviour<TTalk>() == null) return 0;
                return GetBehaviour<TTalk>().PendingSpeaks;
            }
        }
        /// <summary>
        /// Set If This TCharacter Should Eye Tracking To Positioned Target
        /// </summary>
        public void Track(bool track)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.Tracking = track;
            });
        }
        /// <summary>
        /// Invert Current State of Eye Tracking
        /// </summary>
        public void Track()
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.Tracking = !b.Tracking;
            });
        }
        /// <summary>
        /// Set a Transform Target Eye Tracking
        /// </summary>
        public void SetTarget(Transform target)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.SetTarget(target);
            });
        }
        /// <summary>
        /// Set a Position Target Eye Tracking
        /// </summary>
        public void SetTarget(Vector3 targetPosition)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                // The Vector2 conversion keeps x and y and drops z.
                b.SetTarget((Vector2)targetPosition);
            });
        }
        /// <summary>
        /// Set if TCharacter eye should blinking or not
        /// </summary>
        /// <param name="blink"></param>
        public void Blink(bool blink)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.Blink = blink;
            });
        }
        /// <summary>
        /// Invert current state of Eye Blinking
        /// </summary>
        public void Blink()
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.Blink = !b.Blink;
            });
        }
        public void EyeTrackRadius(float radius)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.EyeRadius = radius;
            });
        }
        public void EyeBlinkTimer(float time)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.BlinkTimer = time;
            });
        }
        public void EyeBlinkDuration(float duration)
        {
            ExecuteBehaviour<TEye>((b) =>
            {
                b.BlinkDuration = duration;
            });
        }

        /// <summary>
        /// Needs a TTalk at call time; without one the handler is dropped without notice. This and
        /// the other speak registrations go to the first TTalk only.
        /// </summary>
        public void SpeakStartRegister(Action onSpeak)
        {
            var b = GetBehaviour<TTalk>();
            if (b != null)
                b.onSpeakStart += onSpeak;
        }
        public void SpeakStartUnRegister(Action onSpeak)
        {
            var b = GetBehaviour<TTalk>();
            if (b != null)
                b.onSpeakStart -= onSpeak;
        }
        public void SpeakSequenceRegister(Action<string, SpeakState> onSpeakSequence)
        {
            var b = GetBehaviour<TTalk>();
            if (b != null)
                b.onSpeakSequence += onSpeakSequence;
        }
        public void SpeakSequenceUnRegister(Action<string, SpeakState> onSpeakSequence)
        {
            var b = GetBehaviour<TTalk>();
            if (b != null)
                b.onSpeakSequence -= onSpeakSequence;
        }
        public void SpeakEndRegister(Action onSpeakEnd)
        {
            var b = GetBehaviour<TTalk>();
            if (b != null)
                b.onSpeakEnd += onSpeakEnd;
        }

        public void SpeakEndUnRegister(Action onSpeakEnd)
        {
            var b = GetBehaviour<TTalk>();
            if (b != null)
                b.onSpeakEnd -= onSpeakEnd;
        }

        /// <summary>
        /// These pairs add to and remove from the private events above. The internal handlers added
        /// in OnEnable stay subscribed alongside any registered here.
        /// </summary>
        public void AchievedMarkRegister(Action<Mark> onMark)
        {
            _onMark += onMark;
        }
        public void AchievedMarkUnRegister(Action<Mark> onMark)
        {
            _onMark -= onMark;
        }
        public void LoadMarkRegister(Action<Mark> onLoadMark)
        {
            _onLoadMark += onLoadMark;
        }
        public void LoadMarkUnRegister(Action<Mark> onLoadMark)
        {
            _onLoadMark -= onLoadMark;
        }
        public void RemoveMarkRegister(Action<Mark, Reason> onRemoveMark)
        {
            _onRemoveMark += onRemoveMark;
        }
        public void RemoveMarkUnRegister(Action<Mark, Reason> onRemoveMark)
        {
            _onRemoveMark -= onRemoveMark;
        }
        public void SuppressedMarkRegister(Action<Mark> onSuppressedMark)
        {
            _onSuppressMark += onSuppressedMark;
        }
        public void SuppressedMarkUnRegister(Action<Mark> onSuppressedMark)
        {
            _onSuppressMark -= onSuppressedMark;
        }
        public void ReleasedMarkRegister(Action<Mark> onReleasedMark)
        {
            _onReleasedMark += onReleasedMark;
        }
        public void ReleasedMarkUnRegister(Action<Mark> onReleasedMark)
        {
            _onReleasedMark -= onReleasedMark;
        }
        public void MarkTimeTickRegister(Action<Mark> onTimeTick)
        {
            _onMarkTimeTick += onTimeTick;
        }
        public void MarkTimeTickUnRegister(Action<Mark> onTimeTick)
        {
            _onMarkTimeTick -= onTimeTick;
        }
        public void StateChangedRegister(Action<IState, IState> onStateChanged)
        {
            _onStateChanged += onStateChanged;
        }
        public void StateChangedUnRegister(Action<IState, IState> onStateChanged)
        {
            _onStateChanged -= onStateChanged;
        }
        public void StateInfluenceChangedRegister(Action<IState,int, int> onStateInfluenceChanged)
        {
            _onStateInfluenceChanged += onStateInfluenceChanged;
        }
        public void StateInfluenceChangedUnRegister(Action<IState,int, int> onStateInfluenceChanged)
        {
            _onStateInfluenceChanged -= onStateInfluenceChanged;
        }
        public void TriggerStateRegister(Action<IState, Mark> onTriggerState)
        {
            _onTriggerState += onTriggerState;
        }
        public void TriggerStateUnRegister(Action<IState, Mark> onTriggerState)
        {
            _onTriggerState -= onTriggerState;
        }
        public void MarkChangedInfluenceRegister(Action<Mark,int> onInfluenceChanged)
        {
            _onMarkInfluenceChanged += onInfluenceChanged;
        }
        public void MarkChangedInfluenceUnRegister(Action<Mark,int> onInfluenceChanged)
        {
            _onMarkInfluenceChanged -= onInfluenceChanged;
        }
        /// <summary>
        /// Nothing runs while this component is inactive or disabled, including Meeting.
        /// </summary>
        public void ExecuteBehaviour<T>(Action<T> action) where T : IBehaviour
        {
            // Every matching behaviour runs, in Behaviours order.
            if (!isActiveAndEnabled) return;

            foreach (IBehaviour behaviour in Behaviours)
            {
                if (behaviour is T typed)
                {
                    action(typed);
                }
            }
        }
        /// <summary>
        /// Returns the first match in Behaviours order, or default(T) when none matches.
        /// </summary>
        public T GetBehaviour<T>() where T : IBehaviour
        {
            foreach (IBehaviour behaviour in Behaviours)
            {
                if (behaviour is T typed)
                {
                    return typed;
                }
            }
            return default(T);
        }
        /// <summary>
        /// Empty marker types. As optional parameters they give the struct and class overloads of
        /// GetVariable and SetVariable different signatures, because C# cannot overload on generic
        /// constraints alone.
        /// </summary>
        public class RequireStruct<T> where T : struct { }
        public class RequireClass<T> where T : class { }

        private void ConsoleRun(Mark mark, Console.CommandCondition condition,Reason reason = Reason.Removed)
        {
            // Runs each Console entry whose Condition equals the given one. Condition values not
            // listed in the switch run nothing.
            if (mark.Console.Count < 1) return;
            foreach (Console console in mark.Console)
            {
                switch (console.Condition)
                {
                    case Console.CommandCondition.Achieved: if (condition == Console.CommandCondition.Achieved) console.RunCommand(mark, reason); break;
                    case Console.CommandCondition.Removed: if (condition == Console.CommandCondition.Removed) console.RunCommand(mark, reason); break;
                    case Console.CommandCondition.Suppressed: if (condition == Console.CommandCondition.Suppressed) console.RunCommand(mark, reason); break;
                    case Console.CommandCondition.Released: if (condition == Console.CommandCondition.Released) console.RunCommand(mark, reason); break;
                    case Console.CommandCondition.InfluenceChanged: if (condition == Console.CommandCondition.InfluenceChanged) console.RunCommand(mark, reason); break;
                    case Console.CommandCondition.Load: if (condition == Console.CommandCondition.Load) console.RunCommand(mark, reason); break;
                    case Console.CommandCondition.Trigger: if (condition == Console.CommandCondition.Trigger) console.RunCommand(mark, reason); break;
                }
            }
        }
        public void TRIOMessage(string message)
        {
            TRIOManager.TRIOMessage(message, this);
        }

        /// <summary>
        /// Marks with an active increase, decrease or temporary flag.
        /// </summary>
        public Mark[] LiveMarks()
        {
            return Marks.FindAll((m) => m.IsIncreasing || m.IsDecreasing || m.IsTemporary).ToArray();
        }

        #region Variables
        public bool VariableExist(string varName)
        {
            // Checks the database variables, not this character's Variables list.
            return database.Variables.Exists((v) => v.Name == varName);
        }
        /// <summary>
        /// An unknown name, or a type mismatch that reaches the default branch, gives default(T).
        /// The stored value is converted to T, so an Int variable can be read as float.
        /// </summary>
        public T GetVariable<T>(string varName, RequireStruct<T> ignore = null) where T : struct, IConvertible
        {
            // Override values are read only when Overrided is set. Convert.ChangeType turns the
            // stored value into T, so an Int variable holding 3 read as float gives 3f.
            Variable variable = Variables.Find((v) => v.Name == varName);
            if (variable == null)
                return default(T);

            switch (variable.Type)
            {
                case VariableType.Int:
                    if (!variable.Overrided)
                        return (T)Convert.ChangeType(variable.IntValue, typeof(T));
                    return (T)Convert.ChangeType(variable.IntOverrideValue, typeof(T));
                case VariableType.Bool:
                    if (!variable.Overrided)
                        return (T)Convert.ChangeType(variable.BoolValue, typeof(T));
                    return (T)Convert.ChangeType(variable.BoolOverrideValue, typeof(T));
                case VariableType.Float:
                    if (!variable.Overrided)
                        return (T)Convert.ChangeType(variable.FloatValue, typeof(T));
                    return (T)Convert.ChangeType(variable.FloatOverrideValue, typeof(T));
                default:
                    return default (T);
            }
        }
        public void SetVariable<T>(string varName, T value, RequireStruct<T> ignore = null)where T : struct, IConvertible
        {
            Variable variable = Variables.Find((v) => v.Name == varName);
            if (variable == null)
                return;

            switch (variable.Type)
            {
                case VariableType.Int:
                    // Convert rounds to the nearest integer, with ties going to the even number,
                    // so 2.7f stores 3 and 2.5f stores 2. String and Object variables are left
                    // unchanged by this overload.
                    variable.IntOverrideValue = (int)Convert.ChangeType(value, typeof(int));
                    variable.Overrided = true;
                    break;
                case VariableType.Bool:
                    bool boolValue = (bool)Convert.ChangeType(value, typeof(bool));
                    // Bool overrides are stored as 1 or 0 in the int field.
                    variable.BoolIntOverrideValue = boolValue ? 1 : 0;
                    variable.Overrided = true;
                    break;
                case VariableType.Float:
                    variable.FloatOverrideValue = (float)Convert.ChangeType(value, typeof(float));
                    variable.Overrided = true;
                    break;
            }
        }
        public T GetVariable<T>(string varName, RequireClass<T> ignore = null) where T : class
        {
            // The as cast gives null when T does not match the stored value's type.
            Variable variable = Variables.Find((v) => v.Name == varName);
            if (variable == null)
                return default(T);

            switch (variable.Type)
            {
                case VariableType.String:
                    if (!variable.Overrided)
                        return variable.StringValue as T;
                    return variable.StringOverrideValue as T;
                case VariableType.Object:
                    if (!variable.Overrided)
                        return variable.ObjectValue as T;
                    return variable.ObjectOverrideValue as T;
                default:
                    return default(T);
            }
        }
        public void SetVariable<T>(string varName, T value, RequireClass<T> ignore = null) where T : class
        {
            Variable variable = Variables.Find((v) => v.Name == varName);
            if (variable == null)
                return;

            switch (variable.Type)
            {
                case VariableType.String:
                    // A non-string value becomes null. In the Object case a value that is not a
                    // UnityEngine.Object also becomes null, and Overrided is still set.
                    variable.StringOverrideValue = value as string;
                    variable.Overrided = true;
                    break;
                case VariableType.Object:
                    variable.ObjectOverrideValue = value as UnityEngine.Object;
                    variable.Overrided = true;
                    break;
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Unlike the instance version, this runs even when the character is inactive or disabled.
        /// </summary>
        public static void ExecuteBehaviour<T>(string id,Action<T> action) where T : IBehaviour
        {
            if (!TryGetCharacter(id, out TCharacter character))
            {
                TRIOEditor.Log("Invalid TCharacter ID.",TLog.Error,null);
                return;
            }
            foreach (IBehaviour behaviour in character.Behaviours)
            {
                if (behaviour is T typed)
                {
                    action(typed);
                }
            }
        }

        #region non-descriptive
        public static bool TryGetCharacter(string id,out TCharacter character)
        {
            // Returns the first registered character with that ID.
            character = TRIOManager.Instance.Characters.Find((m) => m.ID == id);
            return character != null;
        }
        #endregion
        /// <summary>
        /// Raises only the local event, not the manager's; the internal handler subscribed in
        /// OnEnable does nothing.
        /// </summary>
        public void refTimeTick(Mark mark)
        {
            _onMarkTimeTick?.Invoke(mark);
        }

        #endregion
        /// <summary>
        /// Clearing temporaryEnumerator lets WaitToRefresh switch states again. The state returns
        /// to the top trigger's state when one is active, otherwise to the manager's default state.
        /// </summary>
        public void ResetTemporaryState()
        {
            if(temporaryEnumerator != null)
            TRIOManager.Instance.StopCoroutine(temporaryEnumerator);
            temporaryEnumerator = null;
            temporaryDuration   = 0f;
            if (Triggers.Count > 0)
            {
                CurrentState = database.stringToState(Triggers[0].TriggerState);
            }
            else
            {
                CurrentState = TRIOManager.DefaultState;
            }
        }
        /// <summary>
        /// WaitForEndOfFrame defers the console commands until the current frame has finished
        /// rendering.
        /// </summary>
        private IEnumerator StartRUN(Mark mark, Console.CommandCondition condition)
        {
            yield return new WaitForEndOfFrame();
            ConsoleRun(mark, condition);
        }
        public override string ToString()
        {
            // Log messages that print this character show its ID.
            return ID;
        }
    }
}

  /*
   * Defines two serializable data types for a relationship system: IState, a named state with a
   * class and a clamped influence range, and Mark, a configurable effect that is attached to a
   * TCharacter. Mark keeps its settings in serialized backing fields and exposes them through
   * properties, several of whose getters clamp the stored value on every read. Most of its
   * chainable methods return the same mark and either change a field and then ask the owning
   * character to refresh, or pass the work to that character (AddMarkInfluence, SetMarkInfluence,
   * Suppress). Those character calls do nothing while no character is attached. Timer coroutines
   * are stopped through TRIOManager.Instance. Marks also convert implicitly to string, int, bool,
   * float, InfluenceType and IClass.
   */
  using System;
  using UnityEngine;
  using System.Collections.Generic;
  using Random = UnityEngine.Random;

  namespace Sollaren
  {
    /// <summary>
    /// MinInfluence and MaxInfluence start at the global setting limits, and setMin and setMax keep
    /// the minimum at least one below the maximum.
    /// </summary>
    [System.Serializable]
    /// <summary>
    /// Contains methods and properties relating to the Intrepid State design.
    /// But you can also use it for Marks too and does have all the functions in a State and Mark class.
    /// </summary>
    public sealed class IState
    {
      /// <summary>
      /// Name is specified for an easy identification
      /// </summary>
      public string Name;
      /// <summary>
      /// An easy to note description indended for designers.
      /// </summary>
      public string Description;
      /// <summary>
      /// Refers to the class of the Intrepid State.
      /// </summary>
      public State Class;
      /// <summary>
      /// Indicates if the intrepid State has a number above the icon.
      /// </summary>
      public bool percentNumber;
      /// <summary>
      /// Clamps the minimum influence value of the State. It's default value is <see cref="TRIOSettings.MIN_STATE_INFLUENCE"/> but can be changed.
      /// </summary>
      public int MinInfluence = TRIOSettings.MIN_STATE_INFLUENCE;
      /// <summary>
      /// Clamps the maximum influence value of the State. It's default value is <see cref="TRIOSettings.MAX_STATE_INFLUENCE"/> but can be changed.
      /// </summary>
      public int MaxInfluence = TRIOSettings.MAX_STATE_INFLUENCE;

      /// <summary>
      /// Creates a new IState class.
      /// </summary>
      /// <param name="name">Name is specified for an easy identification</param>
      /// <param name="type">Refers to the class of the Intrepid State.</param>
      public IState(string name, State type)
      {
        // Description stays null and the influence range keeps its field defaults until the
        // setters are called.
        Name = name;
        Class = type;
      }

      /// <summary>
      /// Implicitly, the intrepid state can act like a string.
      /// </summary>
      /// <param name="state">The intrepid state</param>
      public static implicit operator string(IState state) => state.Name;
      /// <summary>
      /// Compares by Name only, so two distinct states with the same name are equal; null equals
      /// only null.
      /// </summary>
      public static bool operator ==(IState state, IState state2)
      {
        // ReferenceEquals first covers the same instance and the both-null case, and both sides
        // are checked for null before Name is read, so a null operand never throws here.
        return ReferenceEquals(state, state2) || (!(state is null) && !(state2 is null) && state.Name == state2.Name);
      }
      public static bool operator !=(IState state, IState state2)
      {
        // Negates the name-based == so that the two operators always agree.
        return !(state == state2);
      }
      /// <summary>
      /// Sets the minimum influence of this state.
      /// </summary>
      /// <param name="min">The new minimum influence</param>
      public int setMin(int min)
      {
        // The upper bound of MaxInfluence - 1 keeps the minimum strictly below the current
        // maximum; for example, with MaxInfluence 10 a request of 15 is stored as 9.
        MinInfluence = Mathf.Clamp(min, TRIOSettings.MIN_STATE_INFLUENCE, MaxInfluence - 1);
        return MinInfluence;
      }
      /// <summary>
      /// Sets the maximum influence of this state.
      /// </summary>
      /// <param name="max">The new maximum influence</param>
      public int setMax(int max)
      {
        // The lower bound of MinInfluence + 1 keeps the maximum strictly above the current
        // minimum; for example, with MinInfluence 3 a request of 2 is stored as 4.
        MaxInfluence = Mathf.Clamp(max, MinInfluence + 1, TRIOSettings.MAX_STATE_INFLUENCE);
        return MaxInfluence;
      }
      /// <summary>
      /// Sets the description of this state.
      /// </summary>
      /// <param name="newDescription">The new description</param>
      public string setDescription(string newDescription)
      {
        Description = newDescription;
        return Description;
      }

      /// <summary>
      /// Equals(object) and GetHashCode keep the base reference behaviour, so List.Contains or a
      /// Dictionary key lookup treats two distinct states with the same name as different, unlike
      /// ==.
      /// </summary>
      public override bool Equals(object obj)
      {
        return base.Equals(obj);
      }

      public override int GetHashCode()
      {
        return base.GetHashCode();
      }

      public override string ToString()
      {
        return Name;
      }


    }


    /// <summary>
    /// A mark is an effect held by one TCharacter. Its positive and negative state lists,
    /// suppression, blocking, trigger threshold and optional timers feed that character's data.
    /// Setters marked protected are reached only through the constructors, Configure and the
    /// chainable methods below.
    /// </summary>
    [System.Serializable]
    public class Mark
    {

      /// <summary>
      /// These coroutine handles are stored so that increaseTimer, decreaseTimer and KillMe can
      /// stop a running timer before it is replaced or the mark is discarded.
      /// </summary>
      public Coroutine LifeTimeCoroutine { get { return lifeTimeCoroutine; } set { lifeTimeCoroutine = value; } }
      public Coroutine IncreaseCoroutine { get { return increaseCoroutine; } set { increaseCoroutine = value; } }
      public Coroutine DecreaseCoroutine { get { return decreaseCoroutine; } set { decreaseCoroutine = value; } }

      public int UniqueID
      {
        get
        {
          return _ID; }
        protected set
        {
          _ID = value;
        }
      }
      public Sprite Icon
      {
        get
        {
          return _Icon;
        }
        protected set
        {
          _Icon = value;
        }
      }

      public string Name
      {
        get
        {
          return _Name;
        }
        protected set
        {
          _Name = value;
        }
      }

      public string Description
      {
        get
        {
          return _Description;
        }
        protected set
        {
          _Description = value;
        }
      }

      public int BaseInfluence
      {
        get
        {
          // The stored base value is left untouched, and reads are clamped to 1..MaxInfluence, so
          // lowering the maximum also lowers what callers see.
          return Mathf.Clamp(_baseInfluence, 1, MaxInfluence); }
        protected set
        {
          _baseInfluence = value;
        }
      }

      public int Influence
      {
        get
        {
          // The clamp is applied on read. For example, with MaxInfluence 10 a stored 12 reads as
          // 10 and a stored 0 reads as 1, and the implicit int conversion and the comparison
          // operators see these clamped values.
          return Mathf.Clamp(_Influence, 1, MaxInfluence);
        }
        protected set
        {
          _Influence = value;
        }
      }

      public string TriggerState
      {
        get
        {
          return _triggeredState;
        }
        set
        {
          _triggeredState = value;
        }
      }

      public bool Trigger
      {
        get
        {
          return _isTrigger;
        }
        protected set
        {
          _isTrigger = value;
        }
      }

      public int TriggerThreshold
      {
        get
        {
          // Read-time clamp to 1..MaxInfluence, the same as Influence, so a threshold stays
          // reachable even after the maximum is lowered.
          return Mathf.Clamp(_triggerThreshold, 1, MaxInfluence);

        }
        protected set
        {
          _triggerThreshold = value;
        }
      }



      public float Duration //The max duration time
      {
        get
        {
          return _Duration;
        }
        protected set
        {
          _Duration = value;

        }
      }

      public float RemainingTime //The remaining time of the mark's duration
      {
        get
        {
          return _remainingTime;
        }
        set
        {
          _remainingTime = value;
        }
      }

      public float IncreaseTimer
      {
        get
        {
          return _increaseTimer;
        }
        protected set
        {
          _increaseTimer = value;
        }
      }

      public float DecreaseTimer
      {
        get
        {
          return _decreaseTimer;
        }
        protected set
        {
          _decreaseTimer = value;
        }
      }

      public float NegativeMultiplierValue
      {
        get
        {
          // Reads are floored at 0.1, so a stored 0.05 or an unset 0 reads as 0.1, and
          // NegativeInfluence never uses a multiplier below that.
          return Mathf.Clamp(_negativeMultiplierValue, 0.1f, TRIOSettings.MAX_MARK_INFLUENCE);
        }
        protected set
        {
          _negativeMultiplierValue = value;
        }
      }

      public float PositiveMultiplierValue
      {
        get
        {
          // Same read-time clamp as the negative multiplier: values below 0.1 read as 0.1 and
          // values above MAX_MARK_INFLUENCE read as that limit.
          return  Mathf.Clamp(_positiveMultiplierValue,0.1f,TRIOSettings.MAX_MARK_INFLUENCE);
        }
        protected set
        {
          _positiveMultiplierValue = value;
        }
      }
      /// <summary>
      /// The maximum influence of the mark.
      /// </summary>
      public int MaxInfluence
      {
        get
        {
          return _maxInfluence;
        }
        protected set
        {
          _maxInfluence = value;
        }
      }
      /// <summary>
      /// The influence type is how the influence of the mark reacts when the value is meddled with
      /// </summary>
      public InfluenceType InfluenceType
      {
        get
        {
          return _influenceType;
        }
        protected set
        {
          _influenceType = value;
        }
      }


      public List<string> PositiveStates
      {
        get
        {
          return _positiveStates;
        }
        set
        {
          _positiveStates = value;
        }
      }

      public List<string> NegativeStates
      {
        get
        {
          return _negativeStates;
        }
        set
        {
          _negativeStates = value;
        }
      }

      public List<string> SuppressedMarks
      {
        get
        {
          return  _suppressedMarks;
        }
        protected set
        {
          _suppressedMarks = value;
        }
      }

      public List<string> BlockedMarks
      {
        get
        {
          return _blockedMarks;
        }
        protected set
        {
          _blockedMarks = value;
        }
      }

      public bool Suppressed
      {
        get
        {
          return _suppressed;
        }
        protected set
        {
          _suppressed = value;
        }
      }

      public IClass Class
      {
        get
        {
          return _Class;
        }
        protected set
        {
          _Class = value;
        }
      }

      public List<string> Suppressors
      {
        get
        {
          return _suppressors;
        }
        set
        {
          _suppressors = value;
        }
      }

      public string Suppressor
      {
        get
        {

          // Returns the most recently added suppressor, because db_s_uppress appends to the end of
          // the list; with no suppressors it returns null.
          if (Suppressors.Count > 0)
            return Suppressors[Suppressors.Count - 1];
          else
            return null;


        }
      }


      public int PositiveInfluence
      {
        get
        {
          // Multiplies the clamped influence by the clamped multiplier and rounds the result; for
          // example, a multiplier of 1.2 with Influence 4 gives 4.8, which rounds to 5.
          return Mathf.RoundToInt(PositiveMultiplierValue * Influence);
        }
      }

      public int NegativeInfluence
      {
        get
        {
          // The product is rounded first and then negated; for example, a multiplier of 0.4 with
          // Influence 4 gives 1.6, which rounds to 2 and returns -2.
          return -(Mathf.RoundToInt(NegativeMultiplierValue * Influence));
        }
      }

      public bool IsMax
      {
        get
        {
          // Influence is clamped to MaxInfluence, so any stored value at or above the maximum
          // counts as max.
          return (Influence == MaxInfluence);
        }
      }


      public TCharacter Character
      {
        get { return _character; }
        set { _character = value; }
      }

      public bool KeepBlockingWhileSuppressed
      {
        get { return _keepBlockingWhileSuppressed; }
        set { _keepBlockingWhileSuppressed = value; }
      }

      /// <summary>
      /// A check to see if the mark has a increase timer
      /// </summary>
      public bool IsIncreasing
      {
        get
        {
          // -1 is the "no timer" sentinel, which is also the field default and the value the
          // opposite timer gets reset to.
          return !(IncreaseTimer == -1);
        }
      }
      /// <summary>
      /// A check to see if the mark has a decrease timer
      /// </summary>
      public bool IsDecreasing
      {
        get
        {
          return !(DecreaseTimer == -1);
        }
      }
      /// <summary>
      /// A check to see if the mark has a duration timer
      /// </summary>
      public bool IsTemporary
      {
        get
        {
          // A Duration of -1 marks a permanent mark; any other value, including 0, counts as
          // temporary.
          return !(Duration == -1);
        }
      }


      public Mark Default { get; protected set; }

      public TCharacter Spouse
      {
        get
        {
          TCharacter t;
          // Only the ID is stored, so the spouse is looked up again on each read and is null once
          // that character can no longer be found.
          if (TCharacter.TryGetCharacter(_spouseID, out t))
          {
            return t;
          }else
          {
            return null;
          }
        }
        set
        {
           
          // The setter reads value.ID, so passing null throws NullReferenceException.
          _spouseID = value.ID;
        }
      }


      [SerializeField] private int _ID;
      [SerializeField] private Sprite _Icon;
      [SerializeField] private string _Name;
      [SerializeField, TextArea] private string _Description;
      [SerializeField] private int _baseInfluence;
      [SerializeField] private int _Influence;
      [SerializeField] private bool _isTrigger;
      [SerializeField] private string _triggeredState;
      [SerializeField] private int _triggerThreshold;
      /// <summary>
      /// The four time fields default to -1 so that a newly serialized mark is permanent and has no
      /// increase or decrease timer.
      /// </summary>
      [SerializeField] private float _Duration = -1;
      [SerializeField] private float _remainingTime = -1;
      [SerializeField] private float _increaseTimer = -1;
      [SerializeField] private float _decreaseTimer = -1;
      [SerializeField] private float _negativeMultiplierValue;
      [SerializeField] private float _positiveMultiplierValue;
      [SerializeField] private List<string> _positiveStates = new List<string>();
      [SerializeField] private List<string> _negativeStates = new List<string>();
      [SerializeField] private int _maxInfluence;
      [SerializeField] private List<string> _suppressedMarks = new List<string>();
      [SerializeField] private List<string> _blockedMarks = new List<string>();
      [SerializeField] private InfluenceType _influenceType;
      [SerializeField] private IClass _Class;
      [SerializeField] private bool _keepBlockingWhileSuppressed;
      /// <summary>
      /// The spouse is kept as a serialized character ID rather than a reference, so the link
      /// survives serialization.
      /// </summary>
      [SerializeField] private string _spouseID;

      /// <summary>
      /// These runtime fields are not serialized, so after a load the character, the suppression
      /// flag and the coroutine handles are unset and the suppressor list is empty.
      /// </summary>
      private TCharacter _character;
      private bool _suppressed;
      private Coroutine lifeTimeCoroutine;
      private Coroutine increaseCoroutine;
      private Coroutine decreaseCoroutine;
      private List<string> _suppressors = new List<string>();

      public List<Console> Console = new List<Console>();


      public Mark(Sprite icon, string markName, string description, IClass type, int influence, float duration, float increaseTimer, float decreaseTimer, bool trigger, string triggeredState, int triggerThreshold, int maxInfluence, InfluenceType influenceType,List<string> positiveMarks,List<string> negativeMarks, List<string> suppressedMarks,List<string> removeMarks,float n_overrideValue, float p_overrideValue,List<Console> console)
      {
        // Random.Range with int arguments excludes the maximum, so IDs fall in 0..999999998.
        UniqueID = UnityEngine.Random.Range(0, 999999999);
        Icon = icon;
        Name = markName;
        Description = description;
        Influence = influence;
        Class = type;
        Trigger = trigger;
        TriggerState = triggeredState;
        TriggerThreshold = triggerThreshold;
        Duration = duration;
        RemainingTime = duration;
        IncreaseTimer = increaseTimer;
        DecreaseTimer = decreaseTimer;
        // BaseInfluence starts equal to the initial influence, and increase and decrease later use
        // it as the upper bound of each random step.
        BaseInfluence = influence;
        MaxInfluence = maxInfluence;
        InfluenceType = influenceType;
        PositiveStates = positiveMarks;
        NegativeStates = negativeMarks;
        SuppressedMarks = suppressedMarks;
        BlockedMarks = removeMarks;
        // The multipliers are written to their backing fields here, and the property getters still
        // clamp them on every read.
        _negativeMultiplierValue = n_overrideValue;
        _positiveMultiplierValue = p_overrideValue;
        Console = console;
      }
      public Mark(Sprite icon, string markName, string description, IClass type, int influence, float duration, float increaseTimer, float decreaseTimer, bool trigger, string triggeredState, int triggerThreshold, int maxInfluence, InfluenceType influenceType, List<string> positiveMarks, List<string> negativeMarks, List<string> suppressedMarks, List<string> removeMarks, float n_overrideValue, float p_overrideValue,int ID ,TCharacter character,List<Console> console)
      {
        // This overload takes an existing ID and owning character instead of rolling a random ID.
        UniqueID = ID;
        Icon = icon;
        Name = markName;
        Description = description;
        Class = type;
        Influence = influence;
        Trigger = trigger;
        TriggerState = triggeredState;
        TriggerThreshold = triggerThreshold;
        Duration = duration;
        RemainingTime = duration;
        IncreaseTimer = increaseTimer;
        DecreaseTimer = decreaseTimer;
        BaseInfluence = influence;
        MaxInfluence = maxInfluence;
        InfluenceType = influenceType;
        PositiveStates = positiveMarks;
        NegativeStates = negativeMarks;
        SuppressedMarks = suppressedMarks;
        BlockedMarks = removeMarks;
        NegativeMultiplierValue = n_overrideValue;
        _positiveMultiplierValue = p_overrideValue;
        Character = character;
        Console = console;

      }

      [Obsolete("Using this method incorrectly will cause an error. I do not recommend using")]
      public void db_d_efault(Mark mark)
      {

        // Default is assigned only here.
        Default = mark;
      }
      /// <summary>
      /// Unlike the constructors, Configure keeps the existing UniqueID, Character and suppression
      /// data while replacing the definition, and it resets RemainingTime to the new duration.
      /// </summary>
      public void Configure(Sprite icon, string markName, string description, IClass type, int influence, float duration, float increaseTimer, float decreaseTimer, bool trigger, string triggeredState, int triggerThreshold, int maxInfluence, InfluenceType influenceType, List<string> positiveMarks, List<string> negativeMarks, List<string> suppressedMarks, List<string> removeMarks, float n_overrideValue, float p_overrideValue,List<Console> console)
      {
        Icon = icon;
        Name = markName;
        Description = description;
        Influence = influence;
        Class = type;
        Duration = duration;
        RemainingTime = duration;
        IncreaseTimer = increaseTimer;
        DecreaseTimer = decreaseTimer;
        BaseInfluence = influence;
        Trigger = trigger;
        TriggerState = triggeredState;
        TriggerThreshold = triggerThreshold;
        MaxInfluence = maxInfluence;
        InfluenceType = influenceType;
        PositiveStates = positiveMarks;
        NegativeStates = negativeMarks;
        SuppressedMarks = suppressedMarks;
        BlockedMarks = removeMarks;
        NegativeMultiplierValue = n_overrideValue;
        PositiveMultiplierValue = p_overrideValue;
        Console = console;
      }

      public Mark suppress(bool suppressed, string suppressor)
      {
        if (Character == null) return this;
        // The character carries out the suppression; this method does not touch Suppressed or
        // Suppressors itself.
        Character.Suppress(Name, suppressed, suppressor);
        return this;

      }

      public Mark increase()
      {
        if (Character == null) return this;
        // Random.Range with int arguments excludes its upper end, so the step is 1..BaseInfluence;
        // with BaseInfluence 3 it adds 1, 2 or 3.
        Character.AddMarkInfluence(this, Random.Range(1, BaseInfluence + 1));
        return this;
      }

      public Mark decrease()
      {
        if (Character == null) return this;
        // Same random range as increase, but negated; with BaseInfluence 3 the change is -1, -2 or
        // -3.
        Character.AddMarkInfluence(this, -Random.Range(1, BaseInfluence + 1));
        return this;

      }

      [Obsolete("Using this method incorrectly will cause an error. I do not recommend using")]
      public Mark db_s_uppress(bool suppressed, string by)
      {
        // A null or empty suppressor sets the flag directly and leaves the Suppressors list
        // unchanged, so a later named release can recompute the flag from the list.
        if (string.IsNullOrEmpty(by))
        {
          Suppressed = suppressed;
          return this;

        }


        // A duplicate suppressor is ignored. On release, the flag clears only when no listed
        // suppressor remains.
        if (suppressed)
        {
          if (!Suppressors.Exists(s => s == by))
          {
            Suppressors.Add(by);
            Suppressed = suppressed;
          }
        }
        else
        {
          if (Suppressors.Remove(by))
            Suppressed = Suppressors.Count > 0;

        }

        return this;
      }

      public Mark setInfluence(int influence)
      {
        // The character applies the value, so nothing changes while no character is attached.
        if (Character != null)
          Character.SetMarkInfluence(this, influence);
        return this;
      }

      [Obsolete("Using this method incorrectly will cause an error. I do not recommend using")]
      public Mark db_i_nfluence(int influence, bool refresh)
      {
        // Writes the influence directly instead of going through the character, and refreshes only
        // when asked.
        Influence = influence;
        if (refresh)

          CharacterRefresh();
        return this;

      }

      public Mark addInfluence(int influence)
      {
        if (Character == null) return this;
        Character.AddMarkInfluence(this, influence);
        return this;

      }

      public Mark setDescription(string description)
      {
        Description = description;
        return this;
      }

      public Mark setMaxInfluence(int max)
      {
        // The other values are not rewritten, but their getters clamp against the new maximum; for
        // example, an influence of 8 reads as 5 after setMaxInfluence(5).
        MaxInfluence = Mathf.Clamp(max, 1, TRIOSettings.MAX_MARK_INFLUENCE);
        return this;

      }

      public Mark setIcon(Sprite sprite)
      {
        Icon = sprite;
        return this;

      }

      public Mark setNegativeMultiplier(float n_MultiplierValue)
      {
        // The setter floors at 0.001, while the getter applies its own 0.1 floor when the value is
        // read.
        NegativeMultiplierValue = Mathf.Clamp(n_MultiplierValue, 0.001f, TRIOSettings.MAX_MARK_INFLUENCE);
        CharacterRefresh();
        return this;

      }
      public Mark setPositiveMultiplier(float p_MultiplierValue)
      {
        PositiveMultiplierValue = Mathf.Clamp(p_MultiplierValue, 0.001f, TRIOSettings.MAX_MARK_INFLUENCE);
        CharacterRefresh();
        return this;

      }
      public Mark setInfluenceType(InfluenceType influenceType)
      {
        InfluenceType = influenceType;
        return this;

      }

      public Mark setDuration(float duration)
      {
        Duration = duration;
        // RemainingTime restarts at the new duration, and passing -1 makes the mark permanent for
        // IsTemporary.
        RemainingTime = duration;
        return this;

      }

      public Mark setTrigger(bool trigger, string stateName, int threshold)
      {
        TriggerState = stateName;
        Trigger = trigger;
        // The threshold is clamped against the current MaxInfluence, so the maximum needs to be
        // set before the threshold.
        TriggerThreshold = Mathf.Clamp(threshold, 1, MaxInfluence);
        CharacterRefresh();
        return this;

      }

      public Mark setTrigger(bool trigger)
      {
        Trigger = trigger;
        CharacterRefresh();
        return this;

      }

      public Mark setThreshold(int threshold)
      {
        TriggerThreshold = Mathf.Clamp(threshold, 1, MaxInfluence);
        CharacterRefresh();
        return this;
      }

      public Mark setBaseInfluence(int baseInfluence)
      {
        BaseInfluence = Mathf.Clamp(baseInfluence, 1, MaxInfluence);
        return this;

      }

      public Mark addPositiveState(string state)
      {
        if (Character == null) return this;
        // A state is accepted only if it exists in the character's database, which is why a
        // character is required.
        if (Character.database.StateExist(state))
        {
          bool isPositive = PositiveStates.Exists(x => x == state);
          bool isNegative = NegativeStates.Exists(x => x == state);
          // Keeps the positive and negative lists disjoint: a new state is added, a negative one
          // is moved over, and a state that is already positive is left as it is, although the
          // refresh still runs.
          if (!isPositive && !isNegative)
          {
            PositiveStates.Add(state);
          }
          else if (isNegative)
          {
            NegativeStates.Remove(state);
            PositiveStates.Add(state);
          }
          CharacterRefresh();
        }
        return this;
      }
      public Mark removePositiveState(string state)
      {
        // Works without a character, and refreshes only when the state was actually in the list.
        if (PositiveStates.Remove(state))
        {
          CharacterRefresh();
        }
        return this;

      }

      public Mark addNegativeState(string state)
      {
        if (Character == null) return this;
        if (Character.database.StateExist(state))
        {
          bool isPositive = PositiveStates.Exists(x => x == state);
          bool isNegative = NegativeStates.Exists(x => x == state);
          if (!isPositive && !isNegative)
          {
            // Mirror of addPositiveState: a positive state is moved to the negative list, so one
            // state is never in both lists.
            NegativeStates.Add(state);
          }
          else if (isPositive)
          {
            PositiveStates.Remove(state);
            NegativeStates.Add(state);
          }
          CharacterRefresh();
        }
        return this;

      }

      public Mark removeNegativeState(string state)
      {
        if (NegativeStates.Remove(state))
        {
          CharacterRefresh();
        }
        return this;
      }

      /// <summary>
      /// Increase and decrease timers exclude each other: both coroutines stop and the opposite
      /// timer is reset to -1 before the refresh. Fixed marks ignore this call.
      /// </summary>
      public Mark increaseTimer(float timer)
      {

        // Unity stops a coroutine only through the behaviour that runs it, so all timer coroutines
        // go through TRIOManager.Instance; without it, or without a character, nothing changes.
        if (Character == null || TRIOManager.Instance == null || InfluenceType == InfluenceType.Fixed) return this;
        if (decreaseCoroutine != null)
          TRIOManager.Instance.StopCoroutine(decreaseCoroutine);
        if (increaseCoroutine != null)
          TRIOManager.Instance.StopCoroutine(increaseCoroutine);
        decreaseCoroutine = null;
        increaseCoroutine = null;
        _decreaseTimer = -1;
        // The new timer is written only after both handles are cleared, and the refresh then tells
        // the character about it.
        _increaseTimer = timer;
        CharacterRefresh();
        return this;
      }

      public Mark decreaseTimer(float timer)
      {
        if (Character == null || TRIOManager.Instance == null || InfluenceType == InfluenceType.Fixed) return this;
        if (decreaseCoroutine != null)
          TRIOManager.Instance.StopCoroutine(decreaseCoroutine);
        if (increaseCoroutine != null)
          TRIOManager.Instance.StopCoroutine(increaseCoroutine);
        decreaseCoroutine = null;
        increaseCoroutine = null;
        _increaseTimer = -1;
        // Mirror of increaseTimer: the increase timer is reset to -1 before the decrease timer
        // takes the new value.
        _decreaseTimer = timer;
        CharacterRefresh();
        return this;
      }

      public Mark setSpouse(TCharacter spouse)
      {
        // A mark cannot name its own character as spouse; that case returns without changes.
        if (spouse == Character) return this;
        Spouse = spouse;
        return this;

      }

      public Mark setSpouse(string spouseID)
      {
        // The ID is stored only if TRIOManager.Instance has a character with it, so an unknown ID
        // leaves the spouse as it was.
        if (TRIOManager.Instance.Characters.Exists(t => t.ID == spouseID))
        {
          _spouseID = spouseID;
          return this;
        }else
        {
          return this;
        }
      }

      public Mark addBlock(string markName)
      {
        // "all" is matched without regard to case, but the list always receives the lower-case
        // literal.
        if (markName.ToLower() != "all")
        {
          // The named-mark path reads Character.database, so Character must be set, and only marks
          // known to the database and not already listed are added.
          if (Character.database.MarkExist(markName))
          {
            if (!BlockedMarks.Exists(b => b == markName))
            {
              BlockedMarks.Add(markName);
              RefreshBlockList();
            }
          }
        }else
        {
            BlockedMarks.Add("all");
          RefreshBlockList();
        }
        return this;
      }

      public Mark unBlock(string markName)
      {
        // A named mark triggers a refresh only if it was actually removed, while "all" removes one
        // "all" entry and always refreshes.
        if (markName.ToLower() != "all")
        {
          if (BlockedMarks.Remove(markName))
          {
            RefreshBlockList();
          }
        }else
        {
          BlockedMarks.Remove("all");
          RefreshBlockList();
        }
        return this;
      }

      private void RefreshBlockList()
      {
        // Both refresh helpers do nothing without a character, which lets the setters be called on
        // a template mark.
        if (Character != null)
          Character.RefreshBlockList();
      }

      private void CharacterRefresh()
      {
        // RefreshData is called with false on every refresh from this class.
        if (Character != null)
          Character.RefreshData(false);
      }

      [Obsolete("Using this method incorrectly will cause an error. I do not recommend using")]
      public void KillMe()
      {
        // Without a character or a manager the method returns early, and the coroutine handles are
        // left as they are.
        if (Character == null || TRIOManager.Instance == null) return;
        if (decreaseCoroutine != null)
          TRIOManager.Instance.StopCoroutine(decreaseCoroutine);
        if (lifeTimeCoroutine != null)
          TRIOManager.Instance.StopCoroutine(lifeTimeCoroutine);
        if (increaseCoroutine != null)
          TRIOManager.Instance.StopCoroutine(increaseCoroutine);
        decreaseCoroutine = null;
        lifeTimeCoroutine = null;
        increaseCoroutine = null;

      }
      /// <summary>
      /// Prompts any console listening to this mark with a message that has been inputted
      /// </summary>
      /// <param name="message"></param>
      public void TRIOMessage(string message)
      {
        // Forwards to the static manager together with this mark, so the message reaches the
        // consoles listening to the mark.
        TRIOManager.TRIOMessage(message, this);
      }

      public static implicit operator string(Mark mark)
      {
        return mark.Name;
      }

      public static implicit operator int(Mark mark)
      {
        return mark.Influence;
      }
      public static implicit operator bool(Mark mark)
      {
        // Converts to the suppression flag, not to a null check, so if (mark) tests suppression
        // and throws NullReferenceException when mark is null.
        return mark.Suppressed;
      }
      public static implicit operator float(Mark mark)
      {
        // Yields RemainingTime, which is -1 for a permanent mark.
        return mark.RemainingTime;
      }
      public static implicit operator InfluenceType(Mark mark)
      {
        return mark.InfluenceType;
      }

      public static implicit operator IClass(Mark mark)
      {
        return mark.Class;
      }

      public static bool operator >(Mark mark1, Mark mark2)
      {
        // The comparisons use the clamped Influence of both marks, and a null operand throws
        // NullReferenceException.
        return mark1.Influence > mark2.Influence;
      }
      public static bool operator <(Mark mark1, Mark mark2)
      {
        return mark1.Influence < mark2.Influence;

      }
      public static bool operator <=(Mark mark1, Mark mark2)
      {
        return mark1.Influence <= mark2.Influence;

      }
      public static bool operator >=(Mark mark1, Mark mark2)
      {
        return mark1.Influence >= mark2.Influence;
      }

      public override string ToString()
      {
        return Name;
      }

    }


  }

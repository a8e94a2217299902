/*
 * A serializable, named variable holding one stored value per kind (object, string, float, int,
 * bool), a matching set of override values, an Overrided flag and a VariableType tag. Nothing in
 * this class reads the tag or the flag to choose between fields; every property reads or writes
 * its own field. Bools are kept twice, as a bool and as an int clamped to 0 or 1, and only the int
 * setters update both. The copy constructor duplicates the name, the type and the base values.
 */
using System;
using UnityEngine;
namespace Sollaren
{
    /// <summary>
    /// Serializable together with the SerializeField private fields lets Unity save and restore
    /// every value, including the unused kinds.
    /// </summary>
    [Serializable]
    public class Variable
    {
        [SerializeField]
        private string _name;

        [SerializeField]
        private VariableType _type;

        [SerializeField]
        private UnityEngine.Object _objectValue;

        [SerializeField]
        private UnityEngine.Object _objectOverrideValue;

        [SerializeField]
        private string _stringValue;

        [SerializeField]
        private string _stringOverrideValue;

        [SerializeField]
        private float _floatValue;

        [SerializeField]
        private float _floatOverrideValue;

        [SerializeField]
        private int _intValue;

        [SerializeField]
        private int _intOverrideValue;

        [SerializeField]
        private bool _boolValue;

        /// <summary>
        /// Int mirror of _boolValue. The setter keeps it at 0 or 1, but direct serialized edits
        /// could store other numbers.
        /// </summary>
        [SerializeField]
        private int _boolInt = 0;

        [SerializeField]
        private bool _boolOverrideValue;

        [SerializeField]
        private int _boolIntOverrideValue = 0;

        /// <summary>
        /// Only stored here. No getter in this class consults it to switch between a base value and
        /// its override.
        /// </summary>
        [SerializeField]
        private bool _overrided;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public VariableType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public UnityEngine.Object ObjectValue
        {
            get
            {
                return _objectValue;
            }
            set
            {
                _objectValue = value;
            }
        }

        public string StringValue
        {
            get
            {
                return _stringValue;
            }
            set
            {
                _stringValue = value;
            }
        }

        public float FloatValue
        {
            get
            {
                return _floatValue;
            }
            set
            {
                _floatValue = value;
            }
        }

        public int IntValue
        {
            get
            {
                return _intValue;
            }
            set
            {
                _intValue = value;
            }
        }

        public bool BoolValue
        {
            get
            {
                return _boolValue;
            }
            set
            {
                _boolValue = value;
            }
        }

        /// <summary>
        /// The getter clamps again, so a stored 5 reads as 1 and -3 reads as 0.
        /// </summary>
        public int BoolIntValue
        {
            get
            {
                return Mathf.Clamp(_boolInt, 0, 1);
            }
            set
            {
                // Example: value 7 clamps to 1, so BoolValue becomes true and _boolInt becomes 1.
                // Setting BoolValue directly leaves _boolInt unchanged.
                int val = Mathf.Clamp(value, 0, 1);
                BoolValue = val != 0;
                _boolInt = val;
            }
        }


        public UnityEngine.Object ObjectOverrideValue
        {
            get
            {
                return _objectOverrideValue;
            }
            set
            {
                _objectOverrideValue = value;
            }
        }

        public string StringOverrideValue
        {
            get
            {
                return _stringOverrideValue;
            }
            set
            {
                _stringOverrideValue = value;
            }
        }

        public float FloatOverrideValue
        {
            get
            {
                return _floatOverrideValue;
            }
            set
            {
                _floatOverrideValue = value;
            }
        }

        public int IntOverrideValue
        {
            get
            {
                return _intOverrideValue;
            }
            set
            {
                _intOverrideValue = value;
            }
        }

        public bool BoolOverrideValue
        {
            get
            {
                return _boolOverrideValue;
            }
            set
            {
                _boolOverrideValue = value;
            }
        }

        /// <summary>
        /// Same clamping and syncing as BoolIntValue, but applied to the override pair.
        /// </summary>
        public int BoolIntOverrideValue
        {
            get
            {
                return Mathf.Clamp(_boolIntOverrideValue, 0, 1);
            }
            set
            {
                int val = Mathf.Clamp(value, 0, 1);
                BoolOverrideValue = val != 0;
                _boolIntOverrideValue = val;
            }
        }

        public bool Overrided
        {
            get
            {
                return _overrided;
            }
            set
            {
                _overrided = value;
            }
        }

        /// <summary>
        /// Only the name is set. Everything else keeps its C# default (null, 0, false, the enum's
        /// zero value), plus the explicit 0 initializers on the bool ints.
        /// </summary>
        public Variable(string varName)
        {
            Name = varName;
        }

        /// <summary>
        /// Copies through the properties. The override values and Overrided are not assigned here,
        /// so they keep their defaults. Reference fields such as ObjectValue share the source's
        /// object rather than cloning it.
        /// </summary>
        public Variable(Variable v)
        {
            Name = v.Name;
            Type = v.Type;
            ObjectValue = v.ObjectValue;
            StringValue = v.StringValue;
            FloatValue = v.FloatValue;
            IntValue = v.IntValue;
            // BoolValue is assigned after BoolIntValue, so the copy keeps the source's bool even
            // when it was set directly and the int was left behind.
            BoolIntValue = v.BoolIntValue;
            // BoolIntValue has just set BoolValue from the clamped int, so this line decides the
            // final bool.
            BoolValue = v.BoolValue;
        }


    }
}

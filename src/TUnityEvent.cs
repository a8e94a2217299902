using UnityEngine;
using UnityEngine.Events;
using System;

namespace Sollaren
{
    /// <summary>
    /// it is a struct that uses "UnityEvent" to trigger the inputs and outputs of the state in any mode you want.
    /// </summary>
    [Serializable]
    public struct TUnityEvent
    {
        /// <summary>
        /// Name of this Event
        /// </summary>
        public string Name;

        /// <summary>
        /// Description of this Event
        /// </summary>
        [TextArea] public string Description;
        /// <summary>
        /// In and Out hold the events for entering and leaving a state; the constructor takes them
        /// as new and old.
        /// </summary>
        public UnityEvent In;
        public UnityEvent Out;
        public TUnityEvent(string _name, UnityEvent _newEvent, UnityEvent _oldEvent, string _desc)
        {
            Name = _name;
            Description = _desc;
            In = _newEvent;
            Out = _oldEvent;
        }
    }
}

using UnityEngine;

namespace Sollaren.Behaviour
{
    /// <summary>
    /// A mouth: its Animator, the state it is shown in, and whether it can speak. TTalk sets
    /// IsSpeaking and TEye sets IsBlinking.
    /// </summary>
    public abstract class ILips : IBehaviour
    {
        public string activeState;
        public bool canSpeak;

        public abstract Animator animator { get; set; }

        public bool IsSpeaking { get; set; }

        public bool IsBlinking { get; set; }
    }
}

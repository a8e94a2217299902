using UnityEngine;

namespace Sollaren.Behaviour
{
    /// <summary>
    /// Base of the behaviours a TCharacter drives. Meeting and Goodbye tie it to its character, and
    /// each state change is handed on to OnStateChanged with the state received before it.
    /// </summary>
    public abstract class IBehaviour : MonoBehaviour
    {
        private IState lastState;

        public TCharacter Character { get; private set; }

        public void Meeting(TCharacter character)
        {
            Character = character;
        }

        public void Goodbye()
        {
            Character = null;
        }

        /// <summary>
        /// The first change has no earlier state, so the new state is also the old one.
        /// </summary>
        public virtual void ChangeState(IState state)
        {
            IState oldState = lastState ?? state;
            lastState = state;
            OnStateChanged(oldState, state);
        }

        protected virtual void OnStateChanged(IState oldState, IState newState)
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Brings the behaviour into its character's current state once it has met one.
        /// </summary>
        protected virtual void Start()
        {
            if (Character != null)
            {
                ChangeState(Character.CurrentState);
            }
        }
    }
}

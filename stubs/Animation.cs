// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// An Animator keeps the parameters set on it; no clips are played (no renderer here).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object { }

    public class RuntimeAnimatorController : Object { }

    public enum AnimatorControllerParameterType { Float = 1, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    public class Animator : Behaviour
    {
        static readonly HashSet<Animator> pendingTriggers = new HashSet<Animator>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();
        [SerializeField] RuntimeAnimatorController m_Controller;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }

        /// <summary>
        /// The parameters set so far, in the order first set.
        /// </summary>
        public AnimatorControllerParameter[] parameters =>
            floats.Keys.Select(n => new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Float })
                .Concat(bools.Keys.Select(n => new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Bool }))
                .Concat(triggers.Select(n => new AnimatorControllerParameter { name = n, type = AnimatorControllerParameterType.Trigger })).ToArray();

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => triggers.Contains(name) || (bools.TryGetValue(name, out bool v) && v);

        /// <summary>
        /// The trigger reads true until the state machine takes it at the end of the frame.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            pendingTriggers.Add(this);
        }

        internal static void EndFrame()
        {
            foreach (Animator a in pendingTriggers) a.triggers.Clear();
            pendingTriggers.Clear();
        }
    }
}

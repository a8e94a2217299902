/*
 * Declares a lips component with 2D and 3D animation clip slots and an Animator property that
 * Awake fills from the same GameObject. Start and OnDisable only call the ILips base versions.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Sollaren.Behaviour
{
    [RequireComponent(typeof(Animator)), AddComponentMenu("TRIO/TRIOLips[TLips]")]
    public class TLips : ILips
    {
        public AnimationClip ready_2d_idle;
        public AnimationClip ready_2d_normal;
        public AnimationClip ready_2d_speako;
        public AnimationClip ready_2d_openmouth;

        public AnimationClip ready_3d_idle;
        public AnimationClip ready_3d_normal;
        public AnimationClip ready_3d_speako;
        public AnimationClip ready_3d_openmouth;

        public override Animator animator {
            get;
            set;
        }

        // You can Override the Default Start() Function but Do not forget to add base.Start() dude!
        void Awake()
        {
            // RequireComponent makes Unity add an Animator to this GameObject, so this lookup has
            // one to find. Awake runs before Start, so the Animator is set before base.Start runs.
            animator = GetComponent<Animator>();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}

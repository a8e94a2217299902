using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

namespace Sollaren.Behaviour
{
    /// <summary>
    /// Eye component: per-state eye settings are applied once Init has run, tracking runs every
    /// physics step, and blinking loops between BlinkEye and FlashEye coroutines.
    /// </summary>
    [AddComponentMenu("TRIO/TRIOEye[TEye]")]
    public class TEye : IBehaviour
    {
        [SerializeField] EyeObjects[] pEyeObjs;  // (Group) Group of Eye and Pupil Object. Auto Arrange if More than 1 Object.
        [SerializeField] private bool pTrack;  // (Eye Tracking) Eye Tracking On/Off.
        [SerializeField] private Transform rTarget;  // (Target) The Eye will Tracking this object.
        public Vector3? TargetPosition;  // Move the eyes to the Target Positon.
        [SerializeField] private float eyeRadius = 5f;  // (Eye Radius) Eye can Move as long as this value.
        [SerializeField] private BlinkBehaviour blinkBehaviour;  // (Blink Behavior) SetTrigger to override Animator | Sprite: will change using closedEyeImg | Scaling: Blink that scaling on itself.
        [SerializeField] private bool pBlink;  // (Blink) The Eyes can Blink.
        [SerializeField] private float blinkTimer = 3f;  // How long to Blink once
        [SerializeField] private float blinkDuration = 0.15f;  // How long to Blink Animation
        public Sprite closedEyeImg;  // (Eye Image Sprite) Eye Close Idle Image. Assume that you attached this to an Image Component.
        [SerializeField] private string animatorTrigger;  // given SetTrigger name that attached to Animator to Blink the eye.
        public Vector3 targetScale = new(-1, -1, -1);  // If you use Scaling, the main and target scale.
        public List<Animator> eyeObjects = new List<Animator>();  // Use this on Blink Behaviour is on SetTrigger
        private bool ready; // Eye is ready to do a behaviour.
        private bool isBlind;  // Eye are closing.

        /// <summary>
        /// Each value array is indexed by EyeType: slot 0 holds the eye, slot 1 the pupil, with
        /// their starting local positions and sprites.
        /// </summary>
        private Dictionary<EyeObjects, EyeComponent[]> eyeDB = new Dictionary<EyeObjects, EyeComponent[]>(); // Eye and Pupil data

        // Accessable variable
        public bool Tracking
        {
            get => pTrack;
            set => pTrack = value;
        }

        public Transform Target
        {
            get => rTarget;
            protected set => rTarget = value;
        }

        public float EyeRadius
        {
            get => eyeRadius;
            set => eyeRadius = value;
        }

        public BlinkBehaviour BlinkBehavior
        {
            get => blinkBehaviour;
            set => blinkBehaviour = value;
        }

        public bool Blink
        {
            get => pBlink;
            set => pBlink = value;
        }

        public float BlinkTimer
        {
            get => blinkTimer;
            set => blinkTimer = value;
        }

        public float BlinkDuration
        {
            get => blinkDuration;
            set => blinkDuration = value;
        }


        // Eye Harmony Variable
        public EyeHarmony[] eyeHarmony; // The state will be Operate behaviour if it is in Eye Harmony.
        public EyeHarmony defaultState;
        public int selectedState;

        // Coroutines
        Coroutine selectState;
        Coroutine flashEye;
        Coroutine blinkEye;

        /// <summary>
        /// A newer state change cancels a pending selection, so only the latest state's settings
        /// are applied.
        /// </summary>
        protected override void OnStateChanged(IState oldState, IState newState)
        {
            if (selectState != null) StopCoroutine(selectState);  // Stop Coroutine if the State is switch again!
            selectState = StartCoroutine(SelectHarmony(newState.Name));
        }

        /// <summary>
        /// Waits for ready because defaultState is only built in Init, which runs in Start after
        /// state changes may already arrive.
        /// </summary>
        IEnumerator SelectHarmony(string newState)
        {
            yield return new WaitUntil(() => ready);  // Wait until the Eye is Ready

            // Only the first harmony whose stateName matches is used; states with no match fall
            // back to the settings captured at Init.
            EyeHarmony selectedEye = eyeHarmony.ToList().Find(h => h.stateName == newState);
            if (selectedEye != null) SelectHarmony(selectedEye);  // If state is in Eye Harmony, Select it!
            else SelectHarmony(defaultState);  // if not, select default state.
        }

        public override void ChangeState(IState state)
        {
            base.ChangeState(state);  // call the base!
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Starts the blink loop on every enable, replacing any running blink or flash
            // coroutine.
            BlinkCoroutine();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        protected override void Start()
        {
            // Init runs before base.Start so the eye data and defaultState exist before the base
            // start-up runs.
            Init();  // Initialize
            base.Start();
        }

        // You can override the Start() Function.
        private void Awake()
        {
            // Sprite and Scaling blinking act on the eye objects, so with an empty group the
            // component turns itself off; Animator blinking uses the eyeObjects list instead.
            if (pEyeObjs.Length == 0)
            {
                if (blinkBehaviour == BlinkBehaviour.Sprite || blinkBehaviour == BlinkBehaviour.Scaling)
                {
                    TRIOEditor.Log("No Eye objects were found.", TLog.Error, this);
                    enabled = false;
                }
            }
        }

        // Register the components and variable that need to initialize the eye routines.
        private void Init()
        {
            foreach (EyeObjects eyeObj in pEyeObjs)
            {
                // Each array is sized from the EyeType names, so EyeType must keep at least the
                // eye and pupil entries.
                EyeComponent[] eyeComponent = new EyeComponent[System.Enum.GetNames(typeof(EyeType)).Length];

                if (eyeObj.EyeObject != null)
                {
                    // The starting local position is the rest point that tracking offsets from and
                    // the idle branch returns to.
                    eyeComponent[0].Position = eyeObj.EyeObject.transform.position;
                    eyeComponent[0].LocalPosition = eyeObj.EyeObject.transform.localPosition;

                    if (eyeObj.EyeObject.TryGetComponent(out Image _eye))
                        eyeComponent[0].NormalSprite = _eye.sprite;
                }

                if (eyeObj.PupilObject != null)
                {
                    eyeComponent[1].Position = eyeObj.PupilObject.transform.position;
                    eyeComponent[1].LocalPosition = eyeObj.PupilObject.transform.localPosition;

                    if (eyeObj.PupilObject.TryGetComponent(out Image _pupil))
                        eyeComponent[1].NormalSprite = _pupil.sprite;
                }

                eyeDB.Add(eyeObj, eyeComponent);  // simpan ke dictionary.
            }

            BlinkCoroutine();  // Restart the blink loop!
            // The default state is a snapshot of the inspector values at Init; later edits to the
            // fields do not change it.
            defaultState = new EyeHarmony("Default", Tracking, eyeRadius, Blink, closedEyeImg, blinkDuration, blinkTimer);  // Registered Default Eye state.

            ready = true;  // Eye is Ready to do a behaviour!
        }

        // Update the Tracking every update has been received.
        private void FixedUpdate()
        {
            // Tracking waits for Init, since eyeDB is empty and rest positions unknown before it.
            if (!ready) return;  // if Eye Object are not ready yet, then wait! 

            Track();  // Keep Tracking!
        }

        private void Track()
        {
            // Position changes are skipped while the eyes are closed.
            if (isBlind) return;   // if the eyes are closing, leave this function.

            // if the resources are found!
            // Notes:  1. You cannot change the Eye Position to the same as target positon if you decide to use it in node as RectTransform!
            //         2. You also cannot change the Eye Position to the same as target positon if you decide to use it as a float!

            if (Tracking && TargetPosition.HasValue)
            {
                foreach (KeyValuePair<EyeObjects, EyeComponent[]> eye in eyeDB)
                {
                    // Whether the group counts as UI is decided by the eye object alone, and the
                    // pupil uses the same radius.
                    bool isRect = eye.Key.EyeObject is RectTransform;
                    // UI eyes move in pixels, others in world units, so the radius is scaled down:
                    // a radius of 5 gives 5 for UI and 0.05 otherwise.
                    float calculatedRadius = isRect ? EyeRadius : EyeRadius / 100;

                    if (eye.Key.EyeObject != null) // Move the Eye if the Target has been found!
                    {
                        // If eye is UI. Eye and Target distance are greather than 40.
                        // In Other hand, Eye and Target distance are greather than 1.
                        if (Vector2.Distance(TargetPosition.Value, eye.Key.EyeObject.position) > (isRect ? 40 : 1)) // Prevent the eye from do calculation if there're too close.
                        {

                            // The normalized direction gives a unit offset, so the eye moves a
                            // fixed distance toward the target however far away it is.
                            Vector3 pos = (TargetPosition.Value - eye.Key.EyeObject.transform.position).normalized;  // Vector Location limited!
                            // The eye moves half the radius and the pupil the full radius, so the
                            // pupil leads inside the eye: with a UI radius of 10, the eye moves 5
                            // and the pupil 10.
                            eye.Key.EyeObject.transform.localPosition = eye.Value[0].LocalPosition + pos * (calculatedRadius / 2);
                        }
                    }
                    if (eye.Key.PupilObject != null)
                    {
                        // If eye is UI. Eye and Target distance are greather than 40.
                        // In Other hand, Eye and Target distance are greather than 1.
                        if (Vector2.Distance(TargetPosition.Value, eye.Key.PupilObject.position) > (isRect ? 40 : 1)) // Prevent the eye from do calculation if there're too close.
                        {
                            Vector3 pos = (TargetPosition.Value - eye.Key.PupilObject.transform.position).normalized;  // Vector Location limited!
                            eye.Key.PupilObject.transform.localPosition = eye.Value[1].LocalPosition + pos * calculatedRadius;
                        }
                    }
                }
            }
            else if (Tracking && Target != null && Target.gameObject.activeSelf)
            {
                foreach (KeyValuePair<EyeObjects, EyeComponent[]> eye in eyeDB)
                {
                    bool isRect = eye.Key.EyeObject is RectTransform;
                    float calculatedRadius = isRect ? EyeRadius : EyeRadius / 100;

                    if (eye.Key.EyeObject != null)  // Move the Eye if the Target has been found!
                    {
                        // If eye is UI. Eye and Target distance are greather than 40.
                        // In Other hand, Eye and Target distance are greather than 1.
                        if (Vector2.Distance(Target.transform.position, eye.Key.EyeObject.transform.position) > (isRect ? 40 : 1)) // Prevent the eye from do calculation if there're too close.
                        {
                            Vector3 pos = (Target.transform.position - eye.Key.EyeObject.transform.position).normalized;  // Vector Location limited!                    
                            eye.Key.EyeObject.transform.localPosition = eye.Value[0].LocalPosition + pos * (calculatedRadius / 2);  // Calculate the Eye position with the radius.
                        }
                    }
                    if (eye.Key.PupilObject != null) // Move the Eye if the Target has been found!
                    {
                        // If eye is UI. Eye and Target distance are greather than 40.
                        // In Other hand, Eye and Target distance are greather than 1.
                        if (Vector2.Distance(Target.transform.position, eye.Key.PupilObject.transform.position) > (isRect ? 40 : 1)) // Prevent the eye from do calculation if there're too close.
                        {
                            Vector3 pos = (Target.transform.position - eye.Key.PupilObject.transform.position).normalized;  // Vector Location limited!
                            eye.Key.PupilObject.transform.localPosition = eye.Value[1].LocalPosition + pos * calculatedRadius;  // Calculate the Pupil position with the radius.
                        }
                    }
                }
            }
            else
            {
                // If there's no Target found, return to default idle state!
                foreach (KeyValuePair<EyeObjects, EyeComponent[]> eye in eyeDB)
                {
                    if (eye.Key.EyeObject != null)  // Eye and Pupil position to the local position from the script!
                    {
                        eye.Key.EyeObject.transform.localPosition = eye.Value[0].LocalPosition;
                    }
                    if (eye.Key.PupilObject != null)
                    {
                        eye.Key.PupilObject.transform.localPosition = eye.Value[1].LocalPosition;
                    }
                }
            }
        }

        private IEnumerator BlinkEye()
        {
            // blinkTimer is the gap between blinks; it is read once per wait, so a changed value
            // only applies from the next loop.
            yield return new WaitForSeconds(blinkTimer);  // Blinking every x seconds.

            // With blinking off, the loop keeps polling every blinkTimer seconds so turning it
            // back on resumes without restarting.
            if (!pBlink)  // Do not blink if the Eyes are Stopped.
            {
                BlinkCoroutine();
                yield break;
            }

            if (blinkBehaviour == BlinkBehaviour.Sprite)
            {
                foreach (KeyValuePair<EyeObjects, EyeComponent[]> eye in eyeDB)
                {
                    if (eye.Key.EyeObject != null)
                    {
                        if (eye.Key.EyeObject.TryGetComponent(out Image _eye))
                        {
                            _eye.sprite = closedEyeImg;
                            _eye.SetNativeSize();
                        }
                        if (eye.Key.PupilObject && eye.Key.PupilObject.TryGetComponent(out Image _pupil))
                        {
                            _pupil.enabled = false; // Hide the pupil if the closed eye image has been attached.
                        }
                    }
                }
            }
            else if (blinkBehaviour == BlinkBehaviour.Animated)
            {
                foreach (Animator animator in eyeObjects)
                {
                    if (animator.TryGetComponent(out Animator eye))
                    {
                        // The trigger is set only while the parameter of that name reads false, so
                        // an animator that has not consumed the last trigger is not set again.
                        if (!eye.GetBool(animatorTrigger))
                            eye.SetTrigger(animatorTrigger);  // Blink the Eye
                    }
                }
            }
            else if (blinkBehaviour == BlinkBehaviour.Scaling)
            {
                foreach (KeyValuePair<EyeObjects, EyeComponent[]> eye in eyeDB)
                {
                    if (eye.Key.EyeObject != null)
                    {
                        // Lips are flagged as blinking for the whole scaling blink and released in
                        // EndBlink.
                        Character.ExecuteBehaviour<TTalk>((TTalk t) =>
                        {
                            if (t.currentMouth.Lips != null)
                            {
                                t.currentMouth.Lips.IsBlinking = true;
                            }
                        });

                        // PingPong with 2 loops scales toward targetScale and back, each leg
                        // taking blinkDuration.
                        new TRIOLean().setVector(
                            this,  // this object
                            eye.Key.EyeObject.localScale,  // from
                            targetScale, // to
                            blinkDuration, // duration
                            2,  // Loop count
                            LoopType.PingPong,  // restart
                            0,  // delay
                            (x) =>  // every steps..
                            {
                                eye.Key.EyeObject.localScale = new Vector3(
                                    targetScale.x != -1f ? x.x : eye.Key.EyeObject.localScale.x,
                                    targetScale.y != -1f ? x.y : eye.Key.EyeObject.localScale.y,
                                    targetScale.z != -1f ? x.z : eye.Key.EyeObject.localScale.z
                                );
                            },
                            EndBlink,  // when the task has been completed.. (half)
                            () =>  // when a value has been changed..
                            {
                            },
                            false
                        );
                    }
                }
                // Scaling skips the isBlind and FlashCoroutine steps here; EndBlink does them when
                // the tween completes.
                yield break; // Skip some-part!
            }

            isBlind = true;  // Is Blinking
            FlashCoroutine();
        }

        /// <summary>
        /// Stops both coroutines first so only one blink or flash loop runs at a time.
        /// </summary>
        private void FlashCoroutine()
        {
            if (flashEye != null) StopCoroutine(flashEye);
            if (blinkEye != null) StopCoroutine(blinkEye);
            flashEye = StartCoroutine(FlashEye());
        }

        private void BlinkCoroutine()
        {
            if (flashEye != null) StopCoroutine(flashEye);
            if (blinkEye != null) StopCoroutine(blinkEye);

            blinkEye = StartCoroutine(BlinkEye());
        }

        private IEnumerator FlashEye()
        {
            // Animator blinks reopen at once, since the animation itself plays the closed phase.
            if (blinkBehaviour != BlinkBehaviour.Animated)
                yield return new WaitForSeconds(blinkDuration);

            if (blinkBehaviour == BlinkBehaviour.Sprite)
            {
                foreach (KeyValuePair<EyeObjects, EyeComponent[]> eye in eyeDB)
                {
                    if (eye.Key.EyeObject != null)
                    {
                        if (eye.Key.EyeObject.TryGetComponent(out Image _eye))
                        {
                            // Restores the sprite captured at Init, so runtime sprite changes made
                            // elsewhere are replaced after each blink.
                            _eye.sprite = eye.Value[0].NormalSprite;
                            _eye.SetNativeSize();  // Set the Eye's UI size to default size.
                        }

                        if (eye.Key.PupilObject != null && eye.Key.PupilObject.TryGetComponent(out Image _pupil))
                        {
                            _pupil.enabled = true;  // Restore the pupil!
                        }
                    }
                }
            }

            // The eyes count as open again, and the next blink wait starts over.
            isBlind = false;
            BlinkCoroutine();
        }

        private void SelectHarmony(EyeHarmony harmony)
        {
            Tracking = harmony.Tracking;
            EyeRadius = harmony.EyeTrackingRadius;
            Blink = harmony._Blink;
            closedEyeImg = harmony.closedEyeImage;
            blinkDuration = harmony.BlinkDuration;
            blinkTimer = harmony.BlinkTimer;

            // While the eyes are closed the flash step is restarted, so they reopen with the new
            // settings instead of staying shut.
            if (isBlind == false)  // if the eyes has been blink, force to stop!
            {
                BlinkCoroutine();
            }
            else
            {
                FlashCoroutine();
            }
        }

        // Set the target for the Eye to tracking.
        public void SetTarget(Transform target)
        {
            TargetPosition = null;  // Recalculate the target! (reset)
            Target = target;
        }

        // Set the target position for the Eye to tracking.
        public void SetTarget(Vector2 position)
        {
            Target = null; // Recalculate the target! (reset)
            TargetPosition = position;
        }

        // Clear the Target.
        public void ResetTarget()
        {
            TargetPosition = null;
            Target = null;
        }

        // Half of the scaling blink is done: release the lips and open the eyes again.
        private void EndBlink()
        {
            Character.ExecuteBehaviour<TTalk>((TTalk t) =>
            {
                if (t.currentMouth.Lips != null)
                {
                    t.currentMouth.Lips.IsBlinking = false;
                }
            });

            isBlind = true;
            FlashCoroutine();
        }
    }
}

/*
 * Builds a two-eyed test character and drives the world clock to check the TEye component: how far
 * eyes and pupils turn toward a target, their return to rest, sprite, animated and scaling blinks,
 * per-state harmonies, and the character calls that reach the eye. Build puts each eye and pupil
 * on UI images or on plain transforms, sets the eye's start values (radius 10, blink every 1
 * second for 0.2 seconds) and runs 0.1 seconds. Every timing check below therefore counts from 0.1
 * seconds in.
 */
using Sollaren.Behaviour;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Sollaren.Tests
{
    public class EyeTests
    {
        /// <summary>
        /// Handles to the built character, its eye component and both eye and pupil transforms,
        /// index 0 for the left eye at x -50 and 1 for the right at x 50, plus the open and closed
        /// sprites so tests can compare sprite identity with Assert.Same.
        /// </summary>
        sealed class Face
        {
            public TCharacter Character;
            public TEye Eye;
            public Transform[] Eyes = new Transform[2];
            public Transform[] Pupils = new Transform[2];
            public Sprite Open, Closed;

            /// <summary>
            /// On plain-transform builds no Image is added, so this finds none there.
            /// </summary>
            public Image Image(Transform t) => t.GetComponent<Image>();
        }

        /// <summary>
        /// The texture is size by size pixels and the rect covers all of it, so the 32-pixel open
        /// sprite and the 16-pixel closed sprite differ in size, which the blink test reads back
        /// from the image's sizeDelta.
        /// </summary>
        static Sprite NewSprite(string name, float size)
        {
            Sprite sprite = Sprite.Create(new Texture2D((int)size, (int)size), new Rect(0, 0, size, size), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// A character with two eyes and pupils at (-50, 0) and (50, 0): UI images on RectTransforms,
        /// or plain transforms when ui is false.
        /// </summary>
        static Face Build(bool ui = true, BlinkBehaviour blink = BlinkBehaviour.Sprite, params EyeHarmony[] harmonies)
        {
            // The short form builds without a talking mouth.
            return Build(ui, blink, false, harmonies);
        }

        static Face Build(bool ui, BlinkBehaviour blink, bool talk, params EyeHarmony[] harmonies)
        {
            // Resets the world with one extra state, Sad, which the harmony test switches to; the
            // returned database is handed to the manager inside the build callback.
            TRIODatabase database = World.Reset(new IState("Sad", State.State));
            var face = new Face { Open = NewSprite("open", 32), Closed = NewSprite("closed", 16) };
            Engine.Build(() =>
            {
                World.Manager(database);
                face.Character = World.Character("hero");
                var objects = new EyeObjects[2];
                for (int i = 0; i < 2; i++)
                {
                    // UI builds give each object a RectTransform and add images below; the empty
                    // type list leaves a plain Transform with no Image.
                    var types = ui ? new[] { typeof(RectTransform) } : new System.Type[0];
                    var eye = new GameObject("Eye" + i, types);
                    eye.transform.SetParent(face.Character.transform, false);
                    eye.transform.localPosition = new Vector3(i == 0 ? -50 : 50, 0, 0);
                    var pupil = new GameObject("Pupil" + i, types);
                    // Pupils are children of their eye at local zero, the rest position the tests
                    // compare against.
                    pupil.transform.SetParent(eye.transform, false);
                    if (ui)
                    {
                        eye.AddComponent<Image>().sprite = face.Open;
                        pupil.AddComponent<Image>().sprite = NewSprite("pupil", 8);
                    }
                    face.Eyes[i] = eye.transform;
                    face.Pupils[i] = pupil.transform;
                    objects[i] = new EyeObjects { EyeObject = eye.transform, PupilObject = pupil.transform };
                }
                face.Eye = face.Character.gameObject.AddComponent<TEye>();
                // These values are the start settings a state without a harmony gets back: radius
                // 10, blink timer 1 second and duration 0.2 seconds.
                Engine.SetField(face.Eye, "pEyeObjs", objects);
                Engine.SetField(face.Eye, "pTrack", true);
                Engine.SetField(face.Eye, "eyeRadius", 10f);
                Engine.SetField(face.Eye, "blinkBehaviour", blink);
                Engine.SetField(face.Eye, "pBlink", true);
                Engine.SetField(face.Eye, "blinkTimer", 1f);
                Engine.SetField(face.Eye, "blinkDuration", 0.2f);
                face.Eye.closedEyeImg = face.Closed;
                face.Eye.eyeHarmony = harmonies;
                // The talking build adds TTalk and a mouth child whose lips the scaling test asks
                // whether a blink is under way.
                if (talk)
                {
                    face.Character.gameObject.AddComponent<TTalk>();
                    var lips = new GameObject("Mouth").AddComponent<TLips>();
                    lips.transform.SetParent(face.Character.transform, false);
                    lips.activeState = "Normal";
                    lips.canSpeak = true;
                }
            });
            // This 0.1 second run starts the components, so the blink test's 0.85 second run stays
            // under the 1 second blink timer and only the following 0.1 seconds crosses it.
            World.Run(0.1f);
            return face;
        }

        [Fact]
        public void EyesAndPupilsTurnTowardTheTargetByTheirRadiusAndGoBackToRestWithoutOne()
        {
            Face face = Build();
            // Blinking is turned off so a blink can't hold the gaze during the checks.
            face.Character.Blink(false);
            var target = new GameObject("Target");
            target.transform.position = new Vector3(500, 0, 0);

            face.Character.SetTarget(target.transform);
            World.Run(0.1f);
            // With radius 10 and a target far to the right, each eye shifts half the radius, 5
            // units (-50 to -45, 50 to 55), and each pupil shifts the full 10 within its eye.
            Assert.Equal(new Vector3(-45, 0, 0), face.Eyes[0].localPosition);
            Assert.Equal(new Vector3(55, 0, 0), face.Eyes[1].localPosition);
            Assert.Equal(new Vector3(10, 0, 0), face.Pupils[0].localPosition);

            // An inactive target counts as none, so eyes and pupils go back to rest.
            target.SetActive(false);
            World.Run(0.1f);
            Assert.Equal(new Vector3(-50, 0, 0), face.Eyes[0].localPosition);
            Assert.Equal(Vector3.zero, face.Pupils[0].localPosition);

            // A point target: its z of 99 doesn't show in the result, the eye moves 5 up and the
            // pupil 10 up, and no Target transform is kept.
            face.Character.SetTarget(new Vector3(-50, 500, 99));
            World.Run(0.1f);
            Assert.Equal(new Vector3(-50, 5, 0), face.Eyes[0].localPosition);
            Assert.Equal(new Vector3(0, 10, 0), face.Pupils[0].localPosition);
            Assert.Null(face.Eye.Target);

            face.Character.SetTarget(new Vector3(-50, 30, 0));
            face.Eyes[0].localPosition = new Vector3(-50, 0, 0);
            World.Run(0.1f);
            Assert.Equal(new Vector3(-50, 0, 0), face.Eyes[0].localPosition);

            // With tracking off the right eye and pupil stay at rest although a point target is
            // still set.
            face.Character.Track(false);
            World.Run(0.1f);
            Assert.Equal(new Vector3(50, 0, 0), face.Eyes[1].localPosition);
            Assert.Equal(Vector3.zero, face.Pupils[1].localPosition);

            // Disabling the character clears the eye's Character and enabling it sets it again.
            face.Character.enabled = false;
            Assert.Null(face.Eye.Character);
            face.Character.enabled = true;
            Assert.Same(face.Character, face.Eye.Character);
        }

        [Fact]
        public void WorldEyesMoveInHundredthsOfTheirRadiusAndStayWhenWithinOneUnit()
        {
            // Plain transforms with radius 100: the pupil moves a hundredth of it, 1 unit toward a
            // target straight above, and the eye half that, 0.5.
            Face face = Build(ui: false);
            face.Character.Blink(false);
            face.Character.EyeTrackRadius(100);

            face.Character.SetTarget(new Vector3(-50, 100, 0));
            World.Run(0.1f);
            Assert.Equal(new Vector3(-50, 0.5f, 0), face.Eyes[0].localPosition);
            Assert.Equal(new Vector3(0, 1, 0), face.Pupils[0].localPosition);

            Vector3 right = face.Eyes[1].localPosition;
            // A target 0.5 units from the right eye lies within one unit, so the eye doesn't move.
            face.Character.SetTarget(right + new Vector3(0.5f, 0, 0));
            World.Run(0.1f);
            Assert.Equal(right, face.Eyes[1].localPosition);
        }

        [Fact]
        public void SpriteBlinksCloseTheEyesHideThePupilsAndHoldTheGazeForTheBlinksDuration()
        {
            Face face = Build();
            World.Run(0.85f);
            Assert.Same(face.Open, face.Image(face.Eyes[0]).sprite);

            World.Run(0.1f);
            Assert.Same(face.Closed, face.Image(face.Eyes[0]).sprite);
            Assert.Same(face.Closed, face.Image(face.Eyes[1]).sprite);
            // The image takes the 16-pixel closed sprite's size, and pupils are hidden while the
            // eyes are closed.
            Assert.Equal(new Vector2(16, 16), face.Image(face.Eyes[0]).rectTransform.sizeDelta);
            Assert.False(face.Image(face.Pupils[0]).enabled);
            // A target set during the blink doesn't move the eyes until the blink ends.
            face.Character.SetTarget(new Vector3(500, 0, 0));
            World.Run(0.1f);
            Assert.Equal(new Vector3(-50, 0, 0), face.Eyes[0].localPosition);

            // 0.25 seconds later the 0.2 second blink is over: open sprite at 32 by 32, pupils
            // shown, and the gaze reaches -45.
            World.Run(0.15f);
            Assert.Same(face.Open, face.Image(face.Eyes[0]).sprite);
            Assert.Equal(new Vector2(32, 32), face.Image(face.Eyes[0]).rectTransform.sizeDelta);
            Assert.True(face.Image(face.Pupils[0]).enabled);
            Assert.Equal(new Vector3(-45, 0, 0), face.Eyes[0].localPosition);

            // Blink() with no argument turns blinking off (see the last test), so two seconds pass
            // with the eyes open; Blink(true) turns it back on and within a second they close.
            face.Character.Blink();
            World.Run(2f);
            Assert.Same(face.Open, face.Image(face.Eyes[0]).sprite);
            face.Character.Blink(true);
            World.Run(1f);
            Assert.Same(face.Closed, face.Image(face.Eyes[0]).sprite);
        }

        [Fact]
        public void AnimatedBlinksSetTheTriggerAndScalingBlinksScaleTheEyesWhileTheLipsKnow()
        {
            // The extra Animator joins the eye's object list with trigger name Blink; in 1.2
            // seconds one blink comes due, the watcher sees the trigger set in exactly one frame,
            // and afterwards it is cleared.
            Face animated = Build(blink: BlinkBehaviour.Animated);
            var lids = new GameObject("Lids");
            var animator = lids.AddComponent<Animator>();
            var watcher = lids.AddComponent<Watcher>();
            animated.Eye.eyeObjects.Add(animator);
            Engine.SetField(animated.Eye, "animatorTrigger", "Blink");
            World.Run(1.2f);
            Assert.Equal(1, watcher.Frames);
            Assert.False(animator.GetBool("Blink"));

            Face scaling = Build(true, BlinkBehaviour.Scaling, true);
            // Target y 0.1 shrinks the eye's y during a blink, while the x axis, given as -1,
            // keeps its scale of 1.
            scaling.Eye.targetScale = new Vector3(-1, 0.1f, -1);
            ILips lips = scaling.Character.GetBehaviour<TTalk>().currentMouth.Lips;
            // 0.95 seconds plus Build's 0.1 passes the 1 second timer, so the eye is mid-blink and
            // the lips report it; 0.5 seconds more ends the blink with y back at 1 to three
            // decimals.
            World.Run(0.95f);
            Assert.InRange(scaling.Eyes[0].localScale.y, 0.1f, 0.99f);
            Assert.Equal(1f, scaling.Eyes[0].localScale.x);
            Assert.True(lips.IsBlinking);
            World.Run(0.5f);
            Assert.Equal(1f, scaling.Eyes[0].localScale.y, 3);
            Assert.False(lips.IsBlinking);
        }

        /// <summary>
        /// Counts the frames in which its animator's Blink trigger is set, before the frame ends.
        /// </summary>
        public class Watcher : MonoBehaviour
        {
            public int Frames;

            /// <summary>
            /// LateUpdate runs after the frame's Update calls, so it sees a trigger set earlier in
            /// the same frame.
            /// </summary>
            void LateUpdate()
            {
                if (GetComponent<Animator>().GetBool("Blink")) Frames++;
            }
        }

        [Fact]
        public void AStatesHarmonySetsTheEyesAndOtherStatesGetTheStartSettings()
        {
            Sprite tearful = NewSprite("tearful", 16);
            // Read back below in order: state Sad, tracking off, radius 20, blinking off, closed
            // sprite tearful, blink duration 0.5 and timer 3.
            Face face = Build(harmonies: new EyeHarmony("Sad", false, 20f, false, tearful, 0.5f, 3f));

            face.Character.ChangeState("Sad");
            World.Run(0.1f);
            Assert.False(face.Eye.Tracking);
            Assert.Equal(20f, face.Eye.EyeRadius);
            Assert.False(face.Eye.Blink);
            Assert.Same(tearful, face.Eye.closedEyeImg);
            Assert.Equal(0.5f, face.Eye.BlinkDuration);
            Assert.Equal(3f, face.Eye.BlinkTimer);

            // Normal has no harmony, so the start values from Build return: tracking on, radius
            // 10, blinking on, the original closed sprite, 0.2 and 1.
            face.Character.ChangeState("Normal");
            World.Run(0.1f);
            Assert.True(face.Eye.Tracking);
            Assert.Equal(10f, face.Eye.EyeRadius);
            Assert.True(face.Eye.Blink);
            Assert.Same(face.Closed, face.Eye.closedEyeImg);
            Assert.Equal(0.2f, face.Eye.BlinkDuration);
            Assert.Equal(1f, face.Eye.BlinkTimer);
        }

        [Fact]
        public void TheCharactersEyeCallsReachItsEyes()
        {
            Face face = Build();
            // Track() and Blink() with no argument turn the setting off, and every call here takes
            // effect at once, without a World.Run.
            face.Character.Track();
            face.Character.Blink();
            face.Character.EyeTrackRadius(7);
            face.Character.EyeBlinkTimer(4);
            face.Character.EyeBlinkDuration(0.7f);

            Assert.False(face.Eye.Tracking);
            Assert.False(face.Eye.Blink);
            Assert.Equal(7f, face.Eye.EyeRadius);
            Assert.Equal(4f, face.Eye.BlinkTimer);
            Assert.Equal(0.7f, face.Eye.BlinkDuration);
            face.Character.Track(true);
            Assert.True(face.Eye.Tracking);
        }
    }
}

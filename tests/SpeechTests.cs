/*
 * Tests character speech through TTalk and TLips. Build gives a hero three mouths, one per state,
 * with Sad unable to speak, runs one frame, then records the start, sequence and end callbacks in
 * Talker.Events. Sequence events are recorded as "state text". The tests cover plain text with
 * pause {==n} and scream {!!n} tokens, voices from clips and from existing AudioSources, lines and
 * sequences held by the manager, and mouth switching between states. They also cover
 * TRIOAudioMonitor level analysis and a TListener that delays the speak-end event. Most checks
 * read the current mouth's TrioBlend and TrioSpeaking animator parameters and which mouth objects
 * are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollaren.Behaviour;
using Sollaren.Example;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Sollaren.Tests
{
    public class SpeechTests
    {
        /// <summary>
        /// A character with a TTalk and mouths: Normal and Happy can speak, Sad cannot.
        /// </summary>
        sealed class Talker
        {
            public TCharacter Character;
            public TTalk Talk;
            public readonly Dictionary<string, TLips> Mouths = new Dictionary<string, TLips>();
            public readonly List<string> Events = new List<string>();

            public Animator Animator(string state) => Mouths[state].animator;
            /// <summary>
            /// Blend and Speaking read whichever mouth TTalk is using at the moment, so they follow
            /// state changes. Blend is expected to be -1 when nothing is spoken.
            /// </summary>
            public float Blend => Talk.currentMouth.Lips.animator.GetFloat("TrioBlend");
            /// <summary>
            /// Lists the keys of active mouth objects, joined by commas in dictionary order. A
            /// single shown mouth gives just its state name.
            /// </summary>
            public string Shown => string.Join(",", Mouths.Where(m => m.Value.gameObject.activeSelf).Select(m => m.Key));
            public bool Speaking => Talk.currentMouth.Lips.animator.GetBool("TrioSpeaking");
        }

        /// <summary>
        /// setup runs inside the Build callback, after the mouths exist and before the first frame,
        /// so tests can set private event fields first. The Talker callbacks are registered only
        /// after that frame.
        /// </summary>
        static Talker Build(TRIODatabase database, Action<TTalk> setup = null)
        {
            var t = new Talker();
            Engine.Build(() =>
            {
                World.Manager(database);
                t.Character = World.Character("hero");
                t.Talk = t.Character.gameObject.AddComponent<TTalk>();
                foreach (var (state, canSpeak) in new[] { ("Normal", true), ("Sad", false), ("Happy", true) })
                {
                    var mouth = new GameObject("Mouth " + state);
                    mouth.transform.SetParent(t.Character.transform, false);
                    TLips lips = mouth.AddComponent<TLips>();
                    lips.activeState = state;
                    lips.canSpeak = canSpeak;
                    // The Animator is read straight after AddComponent<TLips>, so this code
                    // expects TLips to bring an Animator with it.
                    lips.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
                    t.Mouths[state] = lips;
                }
                setup?.Invoke(t.Talk);
            });
            Engine.Frame(World.Step);
            t.Character.SpeakStartRegister(() => t.Events.Add("start"));
            t.Character.SpeakSequenceRegister((text, state) => t.Events.Add($"{state} {text}"));
            t.Character.SpeakEndRegister(() => t.Events.Add("end"));
            return t;
        }

        static TRIODatabase Database() => World.Reset(new IState("Sad", State.State), new IState("Happy", State.State), new IState("Calm", State.State));

        /// <summary>
        /// Every test tone is 440 Hz, which is what the pitch check in AnalyzeSound expects.
        /// </summary>
        static AudioClip Tone(string name, float seconds) => DemoScene.Tone(name, seconds, 440f);

        /// <summary>
        /// Fails the test if any log line mentions an exception.
        /// </summary>
        static void AssertNoExceptions() => Assert.DoesNotContain(World.Logs, l => l.Contains("Exception"));

        [Fact]
        public void SpeakingTextMovesTheMouthLetterByLetterQueuesTheNextSpeakAndReportsEachPart()
        {
            var unityEvents = new List<string>();
            // Sets TTalk's three UnityEvent fields so the test can require them to fire in the
            // same order as the character and manager callbacks.
            Talker t = Build(Database(), talk =>
            {
                var start = new UnityEvent();
                start.AddListener(() => unityEvents.Add("start"));
                var sequence = new UnityEvent<string, SpeakState>();
                sequence.AddListener((text, state) => unityEvents.Add($"{state} {text}"));
                var end = new UnityEvent();
                end.AddListener(() => unityEvents.Add("end"));
                Engine.SetField(talk, "_onSpeakStart", start);
                Engine.SetField(talk, "_onSpeakSequence", sequence);
                Engine.SetField(talk, "_onSpeakEnd", end);
            });
            var manager = new List<string>();
            TRIOManager.SpeakStartRegister(c => manager.Add($"{c} start"));
            TRIOManager.SpeakSequenceRegister((c, text, state) => manager.Add($"{c} {state} {text}"));
            TRIOManager.SpeakEndRegister(c => manager.Add($"{c} end"));

            // "Hello" starts at once and "{==1}" is queued behind it, hence one pending speak.
            t.Character.Speak("Hello");
            t.Character.Speak("{==1}");
            Assert.True(t.Character.IsSpeaking);
            Assert.Equal(1, t.Character.PendingSpeaks);
            Assert.True(t.Speaking);
            var blends = new List<float>();
            // Samples fifty frames of mouth blend. Somewhere in that run it must hit 0.5 and also
            // 0, as the mouth moves through the letters.
            for (int i = 0; i < 50; i++)
            {
                Engine.Frame(World.Step);
                blends.Add(t.Blend);
            }
            Assert.Contains(blends, b => Math.Abs(b - 0.5f) < 1e-4f);
            Assert.Contains(blends, b => b == 0f);
            Assert.Equal(1f, t.Animator("Normal").GetFloat("TrioSpeed"));
            // The scream is queued after the pause. The expected events give the text part its
            // sequence before "start", give the pause and scream empty text with no start of their
            // own, and end with a single "end".
            t.Character.Speak("{!!1}");
            World.Run(3f);
            Assert.False(t.Character.IsSpeaking);
            Assert.False(t.Speaking);
            Assert.Equal(-1f, t.Blend);
            Assert.Equal(new[] { "Talking Hello", "start", "Waiting ", "Screaming ", "end" }, t.Events);
            Assert.Equal(t.Events, unityEvents);
            Assert.Equal(t.Events.ConvertAll(e => "hero " + e), manager);

            t.Events.Clear();
            // "Later" waits behind "One two three". Speak("Now", true) is expected to cut both:
            // "Later" never reports, the cut line gets no "end", and "Now" starts afresh.
            t.Character.Speak("One two three");
            t.Character.Speak("Later");
            World.Run(0.1f);
            t.Character.Speak("Now", true);
            World.Run(2f);
            Assert.Equal(new[] { "Talking One two three", "start", "Talking Now", "start", "end" }, t.Events);
            AssertNoExceptions();
        }

        [Fact]
        public void PausesAndScreamsInsideALineTakeTheirPlaceAndTime()
        {
            Talker t = Build(Database());

            // The text parts around inline pauses are joined ("Hithere") into one start and one
            // end. Two one-second pauses keep the line running past 0.5 s and finished by 3 s.
            t.Character.Speak("Hi{==1}there{==1}");
            World.Run(0.5f);
            Assert.True(t.Character.IsSpeaking);
            World.Run(2.5f);
            Assert.False(t.Character.IsSpeaking);
            t.Character.Speak("A{!!1}B{==1}");
            World.Run(4f);
            Assert.False(t.Character.IsSpeaking);
            // The same content spoken as a manager Line is expected to behave identically.
            TRIOManager.Instance.Lines.Add(new Line("waits") { Content = "Hi{==1}there{==1}" });
            t.Character.SpeakLine("waits");
            World.Run(0.5f);
            Assert.True(t.Character.IsSpeaking);
            World.Run(2.5f);
            Assert.False(t.Character.IsSpeaking);
            Assert.Equal(new[] { "Talking Hithere", "start", "end", "Talking AB", "start", "end", "Talking Hithere", "start", "end" }, t.Events);
            AssertNoExceptions();
        }

        [Fact]
        public void SpeakingWithAVoicePlaysItUnderTheMouthAndTheMouthFollowsItsLevel()
        {
            Talker t = Build(Database());
            AudioClip clip = Tone("voice", 0.5f);
            var radio = new GameObject("Radio");
            radio.transform.localPosition = new Vector3(5, 0, 0);
            AudioSource source = radio.AddComponent<AudioSource>();
            source.clip = Tone("song", 0.5f);

            // A clip voice is expected as a child of the Normal mouth named after the clip, fully
            // 3D (spatialBlend 1). It is removed once the clip ends.
            t.Character.Speak("La", clip);
            World.Run(0.1f);
            Transform voice = t.Mouths["Normal"].transform.GetChild(0);
            Assert.Equal("voice", voice.name);
            Assert.Equal(1f, voice.GetComponent<AudioSource>().spatialBlend);
            Assert.True(t.Speaking);
            Assert.True(t.Blend > 0f);
            World.Run(0.6f);
            Assert.False(t.Character.IsSpeaking);
            Assert.Equal(-1f, t.Blend);
            Assert.Equal(0, t.Mouths["Normal"].transform.childCount);

            // AudioMode._2D is expected to give the voice spatialBlend 0.
            t.Character.Speak(clip, "", false, AudioMode._2D);
            World.Run(0.1f);
            Assert.Equal(0f, t.Mouths["Normal"].transform.GetChild(0).GetComponent<AudioSource>().spatialBlend);
            World.Run(0.6f);

            // An idle AudioSource is itself moved under the mouth and played. Afterwards it is
            // unparented, and its local position is back at (5,0,0).
            t.Character.Speak("Sing", source);
            World.Run(0.1f);
            Assert.Same(t.Mouths["Normal"].transform, radio.transform.parent);
            Assert.True(source.isPlaying);
            World.Run(0.6f);
            Assert.Null(radio.transform.parent);
            Assert.Equal(new Vector3(5, 0, 0), radio.transform.localPosition);

            // When the source is already playing, a clone named "Radio(Clone)" plays under the
            // mouth, and the original is left where it was.
            source.Play();
            t.Character.Speak(source, "Echo");
            World.Run(0.1f);
            Assert.Null(radio.transform.parent);
            Assert.Equal("Radio(Clone)", t.Mouths["Normal"].transform.GetChild(0).name);
            Assert.True(t.Mouths["Normal"].transform.GetChild(0).GetComponent<AudioSource>().isPlaying);
            World.Run(0.6f);
            Assert.False(t.Character.IsSpeaking);
            AssertNoExceptions();
        }

        [Fact]
        public void AVoiceKeepsItsPlaceWhenTheStateChangesTheMouth()
        {
            Talker t = Build(Database());
            // The two-second voice is half played when the state switches to Happy. It is expected
            // on the Happy mouth at about 0.6 s, continuing rather than restarting.
            t.Character.Speak("La", Tone("voice", 2f));
            World.Run(0.5f);

            t.Character.ChangeState("Happy");
            World.Run(0.1f);

            AudioSource voice = t.Mouths["Happy"].transform.GetChild(0).GetComponent<AudioSource>();
            Assert.Equal("Happy", t.Shown);
            Assert.InRange(voice.time, 0.55f, 0.65f);
        }

        [Fact]
        public void LinesAndSequencesSpeakFromTheManagerWithMarksStatesRandomLinesPausesAndScreams()
        {
            TRIODatabase database = Database();
            database.Marks.Add(World.NewMark("Fear"));
            Talker t = Build(database);
            // greet_1 and greet_2 share the "greet" prefix used by SpeakLineRandom. The tone line
            // carries a clip and _2D, so its voice is expected with spatialBlend 0.
            TRIOManager.Instance.Lines.AddRange(new[]
            {
                new Line("greet_1") { Content = "Hi there" },
                new Line("greet_2") { Content = "Hey" },
                new Line("tone") { Content = "Mm", AudioClip = Tone("hum", 0.3f), _2D = true },
            });
            var intro = new Sequence("intro");
            // Mixes line names with tokens. The test expects Fear added and state Sad within the
            // first second, greet_1 spoken, a pause and a scream, and Normal again by the end.
            intro.Lines.AddRange(new[] { "greet_2", "{**Fear}", "{~~Sad=1}", "{$$greet_1}", "{==1}", "{!!1}" });
            TRIOManager.Instance.Sequences.Add(intro);

            t.Character.SpeakLine("greet_1");
            World.Run(1.5f);
            t.Character.SpeakLine("tone");
            World.Run(0.1f);
            AudioSource hum = t.Mouths["Normal"].transform.GetChild(0).GetComponent<AudioSource>();
            Assert.Equal("hum", hum.clip.name);
            Assert.Equal(0f, hum.spatialBlend);
            World.Run(0.5f);
            t.Character.SpeakLineRandom("greet");
            World.Run(1.5f);
            t.Character.SpeakLineRandom();
            World.Run(1.5f);
            Assert.Equal(new[] { "Talking Hi there", "start", "end", "Talking Mm", "start", "end" }, t.Events.GetRange(0, 6));
            // Both greet lines begin with "H", so either random pick passes. The argument-free
            // random line also yields a full triple, making 12 events.
            Assert.StartsWith("Talking H", t.Events[6]);
            Assert.Equal(12, t.Events.Count);

            t.Events.Clear();
            t.Character.StartSequence("intro");
            World.Run(1f);
            Assert.True(t.Character.Marked("Fear"));
            Assert.Equal("Sad", t.Character.CurrentState.Name);
            World.Run(6f);
            Assert.Equal("Normal", t.Character.CurrentState.Name);
            // Across the whole sequence, only the first spoken part reports "start", and a single
            // "end" closes it.
            Assert.Equal(new[] { "Talking Hey", "start", "Talking Hi there", "Waiting ", "Screaming ", "end" }, t.Events);
            AssertNoExceptions();
        }

        [Fact]
        public void EachStateShowsItsMouthAndAMouthThatCannotSpeakLendsTheWordsToOneThatCan()
        {
            Talker t = Build(Database());
            Assert.Equal("Normal", t.Shown);

            t.Character.ChangeState("Sad");
            World.Run(0.1f);
            Assert.Equal("Sad", t.Shown);

            // In Sad the shown mouth cannot speak, so the Normal mouth is shown while the words
            // play. After they finish the Sad mouth returns.
            t.Character.Speak("Hi");
            World.Run(0.1f);
            Assert.Equal("Normal", t.Shown);
            Assert.True(t.Mouths["Normal"].IsSpeaking);
            World.Run(1f);
            Assert.Equal("Sad", t.Shown);

            // Calm has no mouth of its own, so the Normal mouth is expected.
            t.Character.ChangeState("Calm");
            World.Run(0.1f);
            Assert.Equal("Normal", t.Shown);
        }

        [Fact]
        public void AnalyzeSoundReadsTheLevelAndPitchOfWhatASourcePlays()
        {
            World.Reset();
            var source = new GameObject("Source").AddComponent<AudioSource>();
            // A source with no clip is expected to read -28 dB.
            Assert.Equal(-28f, TRIOAudioMonitor.AnalyzeSound(source).DbValue);

            source.clip = Tone("a4", 1f);
            source.Play();
            World.Run(0.2f);
            // After 0.2 s of the 440 Hz tone, the level and pitch are expected in the ranges
            // below, with pitch near the tone's frequency.
            TRIOAudioMonitor.AudioData data = TRIOAudioMonitor.AnalyzeSound(source);

            Assert.InRange(data.RmsValue, 0.34f, 0.36f);
            Assert.InRange(data.DbValue, 30.5f, 31.5f);
            Assert.InRange(data.PitchValue, 430f, 450f);
            Assert.True(data.HasValue);
        }

        [Fact]
        public void TListenerForwardsSpeakEventsAndANewSpeakCancelsAPendingEnd()
        {
            var seen = new List<string>();
            var start = new UnityEvent();
            var end = new UnityEvent();
            var sequence = new UnityEvent<string>();
            start.AddListener(() => seen.Add("start"));
            end.AddListener(() => seen.Add("end"));
            sequence.AddListener(text => seen.Add(text));
            // The listener forwards start, end and sequence, delaying end by one second. Sequence
            // text is expected before start.
            Talker t = Build(Database(), talk =>
            {
                var listener = new GameObject("Listener").AddComponent<TListener>();
                Engine.SetField(listener, "character", talk.GetComponent<TCharacter>());
                listener.listener.AddRange(new[] { TListener.Listener.SpeakStart, TListener.Listener.SpeakEnd, TListener.Listener.SpeakSequence });
                Engine.SetField(listener, "delaySpeakEnd", 1f);
                Engine.SetField(listener, "OnStartSpeak", start);
                Engine.SetField(listener, "OnSpeakEnd", end);
                Engine.SetField(listener, "OnSpeakSequence", sequence);
            });

            t.Character.Speak("Hi");
            World.Run(0.8f);
            // "Yo" begins at 0.8 s, while the delayed end of "Hi" is still pending. That end never
            // arrives, and the only "end" comes after "Yo".
            t.Character.Speak("Yo");
            World.Run(0.8f);
            Assert.Equal(new[] { "Hi", "start", "Yo", "start" }, seen);
            World.Run(0.8f);
            Assert.Equal(new[] { "Hi", "start", "Yo", "start", "end" }, seen);
        }
    }
}

/*
 * Exercises the database and manager lookups, editor logging, delayed calls, value tweens,
 * TRIOLean and the string, array and time helpers. Each test begins with World.Reset or
 * World.Restart, which clears the engine, the coroutine table and the captured logs, so tests
 * never share state. Timed tests advance the clock through World.Run in fixed 0.02 s frames, so
 * the expected counts and tween values follow from that step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Sollaren.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void DatabaseAndManagerLookUpMarksStatesLinesAndSequences()
        {
            // The unnamed state is passed on purpose: the asserts below expect three states with
            // "Normal" first, so it does not stay as a separate entry.
            TRIODatabase database = World.Reset(new IState("Happy", State.State), new IState("", State.State), new IState("Strong", State.Trait));
            database.Marks.Add(World.NewMark("Fear"));
            // Scene builds the manager and runs one frame, so TRIOManager.Instance exists before
            // its line and sequence lists are filled.
            World.Scene(database);
            TRIOManager.Instance.Lines.AddRange(new[] { new Line("greet_a") { Content = "Hi" }, new Line("greet_b") { Content = "Hey" }, new Line("bye") { Content = "Bye" } });
            TRIOManager.Instance.Sequences.Add(new Sequence("intro"));

            Assert.True(database.MarkExist("Fear"));
            Assert.False(database.MarkExist("Hope"));
            Assert.True(database.TryGetMark("Fear", out Mark fear));
            // A mark found by its UniqueID must be the same object found by name, and an unknown
            // id such as -5 gives false.
            Assert.True(database.TryGetMark(fear.UniqueID, out Mark byId) && byId == fear);
            Assert.False(database.TryGetMark(-5, out _));
            Assert.Same(fear, database.GetMark("Fear"));
            Assert.True(database.StateExist("Happy"));
            // Index 1 holds "Happy" because the default state sits at index 0.
            Assert.Same(database.States[1], database.stringToState("Happy"));
            Assert.Equal(new[] { "Normal", "Happy", "Strong" }, database.StateArray());
            Assert.Equal(3, database.States.Count);
            Assert.Equal(new[] { "Strong" }, database.StateArray(State.Trait));
            Assert.Equal("Normal", TRIODatabase.DefaultState.Name);
            Assert.Same(database.States, TRIOManager.States);
            Assert.Equal("Normal", TRIOManager.DefaultState.Name);

            Assert.Equal("Hey", TRIOManager.Line("greet_b").Content);
            // The true argument silences the "Invalid line name" log, while the call on the next
            // line without it logs the missing name.
            Assert.Null(TRIOManager.Line("nope", true));
            Assert.DoesNotContain(World.Logs, l => l.Contains("Invalid line name"));
            Assert.Null(TRIOManager.Line("nope"));
            Assert.Contains(World.Logs, l => l.Contains("Invalid line name. - nope"));
            Assert.Equal("intro", TRIOManager.Seq("intro").Name);
            Assert.Null(TRIOManager.Seq("outro"));
            // A prefix picks a random line whose name starts with it, an unmatched prefix gives
            // null, and no argument picks any line.
            Assert.StartsWith("greet", TRIOManager.Line_rnd("greet").Name);
            Assert.Null(TRIOManager.Line_rnd("zzz"));
            Assert.Contains(TRIOManager.Line_rnd(), TRIOManager.Instance.Lines);
        }

        [Fact]
        public void EditorLogShowsErrorsAlwaysOtherLogsOnlyInDebugModeAndHighlightsNames()
        {
            TRIODatabase database = World.Reset(new IState("Happy", State.State));
            database.Marks.Add(World.NewMark("Fear"));

            // A GameObject context shows its name in the prefix, and a string context shows its
            // type name "String".
            TRIOEditor.Log("Happy meets Fear", TLog.Log, new GameObject("Hero"));
            TRIOEditor.Log("plain", TLog.Warning, "text");
            Assert.Equal(new[] { "» TRIO( Hero ): Happy meets Fear", "» TRIO( String ): plain" }, World.Logs);
            // State names are wrapped in green and mark names in red, both bold.
            Assert.Contains("<b><color=green>Happy</color></b> meets <b><color=red>Fear</color></b>", World.RawLogs[0]);
            Assert.StartsWith("<b><color=yellow>", World.RawLogs[1]);

            // With DebugMode off, plain logs and warnings are dropped and only errors print; with
            // no context, the parentheses stay empty.
            database.DebugMode = false;
            TRIOEditor.Log("hidden");
            TRIOEditor.Log("hidden", TLog.Warning);
            TRIOEditor.Log("shown", TLog.Error);
            Assert.Equal("» TRIO(  ): shown", World.Logs[2]);
            Assert.Equal(3, World.Logs.Count);
            Assert.StartsWith("<b><color=red>", World.RawLogs[2]);

            // Once the database is gone, the DebugMode check can no longer hide a plain log, so it
            // prints.
            Object.DestroyImmediate(database);
            TRIOEditor.Log("no database");
            Assert.Equal("» TRIO(  ): no database", World.Logs[3]);

            // The nesting order of the tags follows the call order: Link is innermost and Italic
            // outermost.
            Assert.Equal("<i><size=12><link=7>x</link></size></i>", TRIOEditor.Italic(TRIOEditor.Size(TRIOEditor.Link("7", "x"), 12)));
        }

        [Fact]
        public void DelayedCallsRunForeverNTimesOrOnceAndCanBeStoppedOrChanged()
        {
            World.Scene(World.Reset());
            // Each call repeats every 0.1 s, so 0.55 s of 0.02 s frames gives five runs; a count
            // of 3 gives three runs, 0 gives one, and no count repeats until stopped.
            int forever = 0, three = 0, once = 0, stopped = 0, self = 0, again = 0;
            TRIOUtils.DelayedCall("self", 0.1f, () => { self++; TRIOUtils.StopCall("self"); });
            System.Action restart = null;
            // On its first run "again" registers itself again under the same name; the later total
            // of five shows one schedule is kept.
            restart = () => { if (++again == 1) TRIOUtils.DelayedCall("again", 0.1f, restart); };
            TRIOUtils.DelayedCall("again", 0.1f, restart);
            TRIOUtils.DelayedCall("forever", 0.1f, () => forever++);
            TRIOUtils.DelayedCall("three", 0.1f, () => three++, 3);
            TRIOUtils.DelayedCall("once", 0.1f, () => once++, 0);
            TRIOUtils.DelayedCall("stopped", 0.1f, () => stopped++);
            Assert.True(TRIOUtils.IsCalling("stopped"));
            TRIOUtils.StopCall("stopped");
            Assert.False(TRIOUtils.IsCalling("stopped"));

            World.Run(0.55f);
            Assert.Equal(5, forever);
            Assert.Equal(3, three);
            Assert.Equal(1, once);
            Assert.Equal(0, stopped);
            Assert.False(TRIOUtils.IsCalling("three"));
            Assert.Equal(1, self);
            Assert.Equal(5, again);
            Assert.DoesNotContain(World.Logs, l => l.Contains("Exception"));
            TRIOUtils.StopCall("again");

            // The tick already pending still fires about 0.1 s later, at 6; the new 1 s delay
            // applies after it. The loop count of 2 ends the call after that tick and one more, at
            // 7.
            TRIOUtils.SetDelay("forever", 1f);
            TRIOUtils.SetLoop("forever", 2);
            World.Run(0.1f);
            Assert.Equal(6, forever);
            World.Run(0.9f);
            Assert.Equal(6, forever);
            Assert.True(TRIOUtils.IsCalling("forever"));
            World.Run(0.1f);
            Assert.Equal(7, forever);
            Assert.False(TRIOUtils.IsCalling("forever"));
        }

        [Fact]
        public void SetValueTweensFromOneValueToAnotherWithLoopsDelayAndCallbacks()
        {
            World.Scene(World.Reset());
            var normal = new List<float>();
            var pingPong = new List<float>();
            int loops = 0, completes = 0;
            // The tween takes 0.09 s, so each 0.02 s frame adds 2/9, clamped to 1 on the fifth
            // frame. A loop value of 1 gives two passes, and the 0.2 s delay keeps the first 0.15
            // s empty.
            TRIOUtils.setValue("normal", 0, 1, 0.09f, 1, LoopType.Normal, 0.2f, normal.Add, () => completes++, () => loops++);
            TRIOUtils.setValue("pingpong", 0, 1, 0.09f, 1, LoopType.PingPong, 0, pingPong.Add, () => completes++, () => loops++);

            World.Run(0.15f);
            Assert.Empty(normal);
            World.Run(0.5f);
            Assert.Equal(new[] { 2 / 9f, 4 / 9f, 6 / 9f, 8 / 9f, 1f, 2 / 9f, 4 / 9f, 6 / 9f, 8 / 9f, 1f }, normal, new Close());
            // PingPong runs the second pass back from 1 to 0, while Normal restarts at 0.
            Assert.Equal(new[] { 2 / 9f, 4 / 9f, 6 / 9f, 8 / 9f, 1f, 7 / 9f, 5 / 9f, 3 / 9f, 1 / 9f, 0f }, pingPong, new Close());
            Assert.Equal(2, loops);
            Assert.Equal(2, completes);
            Assert.False(TRIOUtils.IsCalling("normal"));

            var chained = new List<float>();
            // The completion callback starts a new tween under the same name, from 5 to 6; the
            // final value 6 shows the replacement ran to its end.
            TRIOUtils.setValue("chain", 0, 1, 0.05f, 0, LoopType.Normal, 0, null,
                () => TRIOUtils.setValue("chain", 5, 6, 0.05f, 0, LoopType.Normal, 0, chained.Add, null, null), null);
            // A loop value of -1 repeats without end, so this tween stops only when its own loop
            // callback calls StopCall.
            TRIOUtils.setValue("halt", 0, 1, 0.05f, -1, LoopType.Normal, 0, null, null, () => TRIOUtils.StopCall("halt"));
            World.Run(0.3f);
            Assert.Equal(6f, chained[chained.Count - 1]);
            Assert.False(TRIOUtils.IsCalling("halt"));
            Assert.DoesNotContain(World.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void TRIOLeanRunsOneTweenAtATimeWithLoopsAndStops()
        {
            TRIODatabase database = World.Reset();
            TRIOManager manager = null;
            Engine.Build(() => manager = World.Manager(database));
            var lean = new TRIOLean();
            var values = new List<float>();
            var vectors = new List<Vector3>();
            int completes = 0, loops = 0;

            // A TRIOLean runs one tween at a time: while the first runs, a second setValue returns
            // null and adds nothing to values.
            Assert.NotNull(lean.setValue(manager, 0, 1, 0.09f, 2, LoopType.PingPong, 0, values.Add, () => completes++, () => loops++));
            Assert.Null(lean.setValue(manager, 5, 6, 0.1f, 0, LoopType.Normal, 0, values.Add, () => completes++, () => loops++));
            World.Run(0.3f);
            Assert.Equal(new[] { 2 / 9f, 4 / 9f, 6 / 9f, 8 / 9f, 1f, 7 / 9f, 5 / 9f, 3 / 9f, 1 / 9f, 0f }, values, new Close());
            Assert.Equal(1, loops);
            Assert.Equal(1, completes);
            // leaning goes back to null once the tween completes.
            Assert.Null(lean.leaning);

            var vector = new TRIOLean();
            // An endless tween of 0.09 s gets three loop callbacks in 0.3 s, and Stop then halts
            // further updates.
            vector.setVector(manager, Vector3.zero, new Vector3(10, 0, 0), 0.09f, -1, LoopType.Normal, 0, vectors.Add, () => completes++, () => loops++);
            World.Run(0.3f);
            Assert.Equal(3, loops);
            vector.Stop();
            int count = vectors.Count;
            World.Run(0.2f);
            Assert.Equal(count, vectors.Count);
            // Stop also fires the completion callback, so completes rises from 1 to 2.
            Assert.Equal(2, completes);
            // The fifth sample is the clamped end of the first pass, x = 10.
            Assert.Equal(10f, vectors[4].x, 3);
            // After Stop, the same instance accepts a new tween.
            Assert.NotNull(vector.setVector(manager, Vector3.zero, Vector3.one, 0.09f, 0, LoopType.Normal, 0, vectors.Add, () => { }, () => { }));
            // Stop on a TRIOLean that never started must not throw.
            new TRIOLean().Stop();

            // With timeScale at 0, only the final true argument keeps these tweens advancing, so
            // their loop counts still grow.
            Time.timeScale = 0;
            int floatLoops = 0, vectorLoops = 0;
            new TRIOLean().setValue(manager, 0, 1, 0.05f, -1, LoopType.Normal, 0, f => { }, null, () => floatLoops++, true);
            new TRIOLean().setVector(manager, Vector3.zero, Vector3.one, 0.05f, -1, LoopType.Normal, 0, v => { }, null, () => vectorLoops++, true);
            World.Run(0.3f);
            Time.timeScale = 1;
            Assert.True(floatLoops > 2);
            Assert.True(vectorLoops > 2);
        }

        [Fact]
        public void StringArrayAndTimeHelpers()
        {
            // Up to 60 s the result is whole seconds, truncated, so 2.5 gives "2". Longer spans
            // use mm:ss, and past an hour hh:mm:ss: 3725 s is 1 h 2 min 5 s.
            Assert.Equal("01:15", TRIOUtils.TimeSpan(75));
            Assert.Equal("01:02:05", TRIOUtils.TimeSpan(3725));
            Assert.Equal("60", TRIOUtils.TimeSpan(60));
            Assert.Equal("2", TRIOUtils.TimeSpan(2.5f));
            // Normalize maps without clamping: 15 on 0–10 lies 1.5 of the way along 0–100, giving
            // 150.
            Assert.Equal(150f, TRIOUtils.Normalize(15, 0, 10, 0, 100));
            Assert.Equal(new[] { 1, 2, 3 }, new[] { 1, 2 }.AddArray(3));
            string[] array = { "a", "b", "c" };
            TRIOUtils.RemoveAt(ref array, 1);
            Assert.Equal(new[] { "a", "c" }, array);
            Assert.Equal("bc", TRIOUtils.GetStringBetweenCharacters("a[bc]d", '[', ']'));
            Assert.Equal(string.Empty, TRIOUtils.GetStringBetweenCharacters("abc", '[', ']'));
            string text = "Héllo, w!";
            // The accented letter, the comma and the "!" are removed, while spaces stay.
            TRIOUtils.RemoveSymbols(ref text);
            Assert.Equal("Hllo w", text);
        }

        /// <summary>
        /// Floats match within 1e-4. GetHashCode returns a constant, so Equals alone decides each
        /// match.
        /// </summary>
        class Close : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) => System.Math.Abs(a - b) < 1e-4f;
            public int GetHashCode(float f) => 0;
        }
    }
}

/*
 * Tests how characters join the TRIO manager, how a character's variables relate to the
 * database's, and which callbacks the manager sends. Each test starts from World.Reset, which
 * returns a fresh database to fill. It then builds the scene inside Engine.Build and moves time on
 * with Engine.Frame(World.Step) or World.Run. Characters, listeners and probes are made inside the
 * build lambda and read back afterwards through captured locals. Probe turns each callback it
 * overrides into a line, so a test can compare the exact order of events.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Sollaren.Tests
{
    public class CharacterTests
    {
        [Fact]
        public void CharacterJoinsWithAUniqueIdTheDatabaseVariablesTheDefaultStateAndItsDefaultMarks()
        {
            // Reset takes the states to add; Normal needs no entry, as the hero is found in Normal
            // after the first frame.
            TRIODatabase database = World.Reset(new IState("Happy", State.State));
            // A trait with Happy as its positive state; its effect on the hero shows only after
            // time runs, at the end of the test.
            database.Marks.Add(World.NewMark("Kind", IClass.Trait, positive: new[] { "Happy" }));
            database.Variables.Add(new Variable("Gold") { Type = VariableType.Int, IntValue = 7 });
            // Assigned inside the build lambda, so they stay null until Engine.Build has run it.
            TCharacter hero = null, twin = null;
            int normalIn = 0;
            var changes = new List<string>();
            Engine.Build(() =>
            {
                World.Manager(database);
                hero = World.Character("hero", database.GetMark("Kind"));
                // Reuses the ID hero: the manager keeps both characters but gives this one another
                // ID and logs the old one.
                twin = World.Character("hero");
                // Counts entries into Normal; one frame later the count is 1, so entering the
                // first state calls the listener once.
                hero.Listeners = new[] { World.Listener("Normal", () => normalIn++, null) };
            });
            // Registered after the build but before the first frame, so it catches each
            // character's first state entry, which is reported as Normal>Normal.
            TRIOManager.StateChangedRegister((c, o, n) => changes.Add($"{c.ID}:{o}>{n}"));

            Assert.Equal(new[] { hero, twin }, TRIOManager.Instance.Characters);
            Assert.NotEqual("hero", twin.ID);
            Assert.Contains(World.Logs, l => l.Contains("TCharacter ID's must be unique") && l.Contains("Old ID: hero"));
            // Database variables can be read through the character right after the build, before
            // any frame.
            Assert.Equal(7, hero.GetVariable<int>("Gold"));
            // Default marks are not on the character yet; they appear only after the first frame,
            // as checked below.
            Assert.Empty(hero.Marks);

            Engine.Frame(World.Step);

            Assert.Equal("Normal", hero.CurrentState.Name);
            Assert.Equal(1, normalIn);
            // The order follows creation: hero first, then the renamed twin.
            Assert.Equal(new[] { "hero:Normal>Normal", $"{twin.ID}:Normal>Normal" }, changes);
            Assert.True(hero.Marked("Kind"));
            // The character holds its own Mark object, not the database's instance.
            Assert.NotSame(database.GetMark("Kind"), hero.GetMark("Kind"));
            World.Run(0.1f);
            // After 0.1 s the Kind trait has given Happy an influence of 1.
            Assert.Equal(1, hero.GetStateInfluence("Happy"));
        }

        [Fact]
        public void CharacterVariablesWriteToTheOverrideValuesAndTheManagerToTheDatabase()
        {
            TRIODatabase database = World.Reset();
            var sword = new GameObject("Sword");
            var shield = new GameObject("Shield");
            database.Variables.Add(new Variable("Gold") { Type = VariableType.Int, IntValue = 7 });
            database.Variables.Add(new Variable("Speed") { Type = VariableType.Float, FloatValue = 1.5f });
            // A bool can be stored as an int: BoolIntValue 1 reads back as true, like BoolValue
            // true on the next line.
            database.Variables.Add(new Variable("Alive") { Type = VariableType.Bool, BoolIntValue = 1 });
            database.Variables.Add(new Variable("Brave") { Type = VariableType.Bool, BoolValue = true });
            database.Variables.Add(new Variable("Title") { Type = VariableType.String, StringValue = "Sir" });
            database.Variables.Add(new Variable("Item") { Type = VariableType.Object, ObjectValue = sword });
            // Scene builds a scene from the database and returns the characters it made; index 0
            // is the one named hero.
            TCharacter hero = World.Scene(database, "hero")[0];

            Assert.Equal(1.5f, hero.GetVariable<float>("Speed"));
            Assert.True(hero.GetVariable<bool>("Alive"));
            Assert.True(hero.GetVariable<bool>("Brave"));
            Assert.Equal("Sir", hero.GetVariable<string>("Title"));
            Assert.Same(sword, hero.GetVariable<GameObject>("Item"));

            hero.SetVariable("Gold", 9);
            hero.SetVariable("Speed", 2.5f);
            hero.SetVariable("Alive", false);
            hero.SetVariable("Title", "Lord");
            hero.SetVariable("Item", shield);
            // No variable has this name: the call adds none (VariableExist stays false), and
            // reading it gives the type's default, 0.
            hero.SetVariable("Missing", 1);

            Assert.Equal(9, hero.GetVariable<int>("Gold"));
            Assert.Equal(2.5f, hero.GetVariable<float>("Speed"));
            Assert.False(hero.GetVariable<bool>("Alive"));
            Assert.Equal("Lord", hero.GetVariable<string>("Title"));
            Assert.Same(shield, hero.GetVariable<GameObject>("Item"));
            // The stored IntValue is still 7, so SetVariable on a character writes an override
            // rather than the base value.
            Assert.Equal(7, hero.Variables.Find(v => v.Name == "Gold").IntValue);
            Assert.True(hero.VariableExist("Gold"));
            Assert.False(hero.VariableExist("Missing"));
            Assert.Equal(0, hero.GetVariable<int>("Missing"));

            // The manager reads the database's value, 7, not the hero's override of 9.
            Assert.Equal(7, TRIOManager.GetVariable<int>("Gold"));
            TRIOManager.SetVariable("Gold", 3);
            TRIOManager.SetVariable("Alive", false);
            TRIOManager.SetVariable("Title", "Dame");
            Assert.Equal(3, TRIOManager.GetVariable<int>("Gold"));
            Assert.False(TRIOManager.GetVariable<bool>("Alive"));
            Assert.Equal("Dame", TRIOManager.GetVariable<string>("Title"));
            // Item was never set through the manager, so it keeps the database's sword.
            Assert.Same(sword, TRIOManager.GetVariable<GameObject>("Item"));
            // Writing 3 to the database leaves the hero's override of 9 in place.
            Assert.Equal(9, hero.GetVariable<int>("Gold"));
        }

        /// <summary>
        /// A TRIOMonoBehaviour that writes down what the manager tells it.
        /// </summary>
        public class Probe : TRIOMonoBehaviour
        {
            /// <summary>
            /// One line per callback, in the order the manager made them; the expected lists show
            /// that a character sender prints as its ID and a mark as its name.
            /// </summary>
            public readonly List<string> Heard = new List<string>();

            public override void OnMessage(string message, object sender) => Heard.Add($"message {message} from {sender}");
            public override void OnAchievedMark(TCharacter character, Mark mark) => Heard.Add($"achieved {mark}");
            public override void OnChangeMarkInfluence(TCharacter character, Mark mark, int changedInfluence) => Heard.Add($"influence {mark} {changedInfluence}");
            public override void OnRemoveMark(TCharacter character, Mark mark, Reason reason) => Heard.Add($"removed {mark} {reason}");
            public override void OnLoadMark(TCharacter character, Mark mark) => Heard.Add($"loaded {mark}");
            public override void OnSuppressedMark(TCharacter character, Mark mark) => Heard.Add($"suppressed {mark}");
            public override void OnReleasedMark(TCharacter character, Mark mark) => Heard.Add($"released {mark}");
            public override void OnStateChanged(TCharacter character, IState oldState, IState newState) => Heard.Add($"state {oldState}>{newState}");
            public override void OnStateInfluenceChanged(TCharacter character, IState state, int influence, int oldInfluence) => Heard.Add($"state influence {state} {oldInfluence}>{influence}");
            public override void OnStateTriggered(TCharacter character, IState triggeredState, Mark trigger) => Heard.Add($"triggered {triggeredState} by {trigger}");
        }

        [Fact]
        public void MessagesAndManagerEventsReachListenersAndTRIOMonoBehavioursUntilTheyAreDisabled()
        {
            TRIODatabase database = World.Reset(new IState("Angry", State.State));
            // Fury has influence 3 against threshold 2, Angry as both positive and trigger state,
            // and it suppresses Doubt; each of these shows up in the expected event list.
            database.Marks.Add(World.NewMark("Fury", positive: new[] { "Angry" }, suppresses: new[] { "Doubt" }, triggerState: "Angry", influence: 3, threshold: 2));
            database.Marks.Add(World.NewMark("Doubt"));
            TCharacter hero = null;
            Probe probe = null, keeper = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                hero = World.Character("hero");
                probe = new GameObject("Probe").AddComponent<Probe>();
                keeper = new GameObject("Keeper").AddComponent<Probe>();
                // Clears keeper's private RemoveListenersOnDisable flag, so keeper still hears
                // messages after being disabled while probe stops.
                Engine.SetField(keeper, "RemoveListenersOnDisable", false);
            });
            var messages = new List<string>();
            System.Action<string, object> listener = (m, s) => messages.Add($"{m} from {s}");
            TRIOManager.OnMessageRegister(listener);
            Engine.Frame(World.Step);
            // Drops what the probe heard during the first frame, so the list starts with this
            // test's own calls.
            probe.Heard.Clear();

            hero.TRIOMessage("hello");
            hero.AddMark("Doubt");
            // AddMark returns the new mark, so this message goes out with Fury as its sender.
            hero.AddMark("Fury").TRIOMessage("ping");
            World.Run(0.1f);
            // Without a reason the removal is reported as Removed, and Fury's suppression of Doubt
            // ends with it.
            hero.RemoveMark("Fury");
            // Reloading the data reports the one mark still held, Doubt, as loaded.
            hero.RefreshData(true);
            World.Run(0.1f);

            Assert.Equal(new[] { "hello from hero", "ping from Fury" }, messages);
            // Achieved and influence events come during AddMark, ahead of the ping, while
            // suppression, state influence and the state change wait for World.Run.
            Assert.Equal(new[]
            {
                "message hello from hero", "achieved Doubt", "influence Doubt 1", "achieved Fury", "influence Fury 3",
                "message ping from Fury", "suppressed Doubt", "state influence Angry 0>3", "state Normal>Angry",
                "triggered Angry by Fury", "released Doubt", "removed Fury Removed", "loaded Doubt",
                "state influence Angry 3>0", "state Angry>Normal",
            }, probe.Heard);

            // With the listener gone, bye must not reach messages, which stays at its two entries.
            TRIOManager.OnMessageUnRegister(listener);
            probe.enabled = false;
            keeper.enabled = false;
            probe.Heard.Clear();
            keeper.Heard.Clear();
            // Only keeper, disabled but still registered, should hear this.
            hero.TRIOMessage("bye");
            Assert.Equal(2, messages.Count);
            Assert.Empty(probe.Heard);
            Assert.Equal(new[] { "message bye from hero" }, keeper.Heard);
        }
    }
}

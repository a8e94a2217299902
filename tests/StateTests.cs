/*
 * Tests state logic on a one-character scene. The covered behaviours are state influence from
 * marks with multipliers and clamping, trigger marks that force a state over manual changes,
 * delayed and temporary state changes with their fallback, and the in-listener count after a saved
 * state is loaded. Both the character's callbacks and the manager's callbacks are checked, and the
 * manager's carry the character as an extra first argument.
 */
using System.Collections.Generic;
using Xunit;

namespace Sollaren.Tests
{
    public class StateTests
    {
        [Fact]
        public void StateInfluenceSumsTheUnsuppressedMarksWithTheirMultipliersClampedToTheStateRange()
        {
            // Happy's influence is clamped to the range -5 to 10.
            TRIODatabase database = World.Reset(new IState("Happy", State.State) { MinInfluence = -5, MaxInfluence = 10 });
            database.Marks.Add(World.NewMark("Joy", influence: 3, positive: new[] { "Happy" }));
            database.Marks.Add(World.NewMark("Gloom", influence: 2, negative: new[] { "Happy" }));
            database.Marks.Add(World.NewMark("Bliss", influence: 9, positive: new[] { "Happy" }));
            TCharacter hero = World.Scene(database, "hero")[0];
            var own = new List<string>();
            var manager = new List<string>();
            hero.StateInfluenceChangedRegister((s, i, o) => own.Add($"{s} {o}>{i}"));
            TRIOManager.StateInfluenceChangedRegister((c, s, i, o) => manager.Add($"{c}:{s} {o}>{i}"));
            Assert.Equal(0, hero.GetStateInfluence("Happy"));
            // An unknown state name reads -1, while a known state with no marks reads 0.
            Assert.Equal(-1, hero.GetStateInfluence("Nowhere"));

            hero.AddMark("Joy").setPositiveMultiplier(2f);
            hero.AddMark("Gloom").setNegativeMultiplier(1.5f);
            // Joy contributes 3×2 = 6 and Gloom contributes -(2×1.5) = -3, giving 3.
            World.Run(0.1f);
            Assert.Equal(3, hero.GetStateInfluence("Happy"));
            hero.AddMark("Bliss");
            World.Run(0.1f);
            // Bliss adds 9, so 6-3+9 = 12, which is clamped to the maximum 10.
            Assert.Equal(10, hero.GetStateInfluence("Happy"));
            IReadData happy = System.Array.Find(hero.GetStateData(), d => d.State.Name == "Happy");
            Assert.Equal(10, happy.Influence);
            // All three marks are listed even though the total was clamped.
            Assert.Equal(3, happy.Marks.Count);

            hero.RemoveMark("Joy");
            hero.RemoveMark("Bliss");
            hero.GetMark("Gloom").setNegativeMultiplier(4f);
            World.Run(0.1f);
            // Only Gloom is left, at -(2×4) = -8, which is clamped to the minimum -5. Each
            // callback reports "old>new".
            Assert.Equal(-5, hero.GetStateInfluence("Happy"));
            Assert.Equal(new[] { "Happy 0>3", "Happy 3>10", "Happy 10>-5" }, own);
            Assert.Equal(own.ConvertAll(e => "hero:" + e), manager);
        }

        [Fact]
        public void TheStrongestTriggerAtItsThresholdForcesItsStateUntilNoTriggerIsLeft()
        {
            TRIODatabase database = World.Reset(new IState("Angry", State.State), new IState("Scared", State.State), new IState("Sad", State.State));
            // Fury is stackable with influence 2 and threshold 3. One add gives 2 and does not
            // trigger; two adds give 4 and force Angry. Panic reaches its threshold of 1 with a
            // single add.
            database.Marks.Add(World.NewMark("Fury", influence: 2, influenceType: InfluenceType.Stackable, triggerState: "Angry", threshold: 3));
            database.Marks.Add(World.NewMark("Panic", influence: 1, triggerState: "Scared", threshold: 1));
            TCharacter hero = World.Scene(database, "hero")[0];
            var seen = new List<string>();
            hero.Listeners = new[]
            {
                World.Listener("Normal", () => seen.Add("in Normal"), () => seen.Add("out Normal")),
                World.Listener("Angry", () => seen.Add("in Angry"), () => seen.Add("out Angry")),
            };
            hero.TriggerStateRegister((s, m) => seen.Add($"{s} by {m}"));
            TRIOManager.TriggeredStateRegister((c, s, m) => seen.Add($"manager: {s} by {m}"));

            Mark fury = hero.AddMark("Fury");
            World.Run(0.1f);
            Assert.False(hero.Triggered("Angry"));
            hero.AddMark("Fury");
            World.Run(0.1f);
            Assert.Equal("Angry", hero.CurrentState.Name);
            Assert.True(hero.Triggered("Angry"));
            Assert.Same(fury, hero.CurrentTrigger);

            hero.AddMark("Panic");
            // While Fury is triggering, both the weaker Panic and a manual ChangeState are
            // expected to leave Angry in place.
            hero.ChangeState("Sad");
            World.Run(0.1f);
            Assert.Equal("Angry", hero.CurrentState.Name);
            hero.RemoveMark("Fury");
            World.Run(0.1f);
            // With Fury gone, Panic takes over and forces Scared. Once no trigger is left, the
            // character returns to Normal.
            Assert.Equal("Scared", hero.CurrentState.Name);
            hero.RemoveMark("Panic");
            World.Run(0.1f);
            Assert.Equal("Normal", hero.CurrentState.Name);
            // Only Normal and Angry have listeners, so Scared logs nothing. The in/out calls come
            // before the trigger callbacks of the same change.
            Assert.Equal(new[]
            {
                "out Normal", "in Angry", "Angry by Fury", "manager: Angry by Fury",
                "out Angry", "Scared by Panic", "manager: Scared by Panic", "in Normal",
            }, seen);
        }

        [Fact]
        public void ChangeStateWaitsItsDelayAndATemporaryStateReturnsToTheTriggersStateOrTheDefault()
        {
            TRIODatabase database = World.Reset(new IState("Sad", State.State), new IState("Happy", State.State), new IState("Angry", State.State));
            database.Marks.Add(World.NewMark("Fury", triggerState: "Angry"));
            TCharacter hero = World.Scene(database, "hero")[0];

            // The change waits 0.5 s, so the state is still Normal at 0.3 s and Sad at 0.6 s.
            hero.ChangeState("Sad", 0.5f);
            World.Run(0.3f);
            Assert.Equal("Normal", hero.CurrentState.Name);
            World.Run(0.3f);
            Assert.Equal("Sad", hero.CurrentState.Name);

            World.Logs.Clear();
            // Both unknown-state calls leave Sad in place, and each logs one "Undefined state
            // returned." line.
            hero.ChangeState("Nowhere");
            hero.TemporaryState("Nowhere", 0.1f);
            World.Run(0.05f);
            Assert.Equal("Sad", hero.CurrentState.Name);
            Assert.Equal(2, World.Logs.FindAll(l => l.EndsWith("Undefined state returned. ")).Count);
            Assert.True(database.stringToState("Nowhere") == null);
            Assert.True(hero.CurrentState != null);
            World.Run(0.1f);

            // A temporary state applies immediately and falls back to Normal after its 0.5 s.
            hero.TemporaryState("Happy", 0.5f);
            Assert.Equal("Happy", hero.CurrentState.Name);
            World.Run(0.6f);
            Assert.Equal("Normal", hero.CurrentState.Name);

            hero.AddMark("Fury");
            World.Run(0.1f);
            // With Fury triggering Angry, the temporary Happy still shows for its duration and
            // then returns to Angry instead of Normal.
            hero.TemporaryState("Happy", 0.5f);
            World.Run(0.1f);
            Assert.Equal("Happy", hero.CurrentState.Name);
            World.Run(0.5f);
            Assert.Equal("Angry", hero.CurrentState.Name);
        }

        [Fact]
        public void ACharacterLoadedInAnotherStateRunsTheNewStatesInListenerOncePerChange()
        {
            // Builds new IState objects for each call, so Reset and Restart never share instances.
            IState[] States() => new[] { new IState("Sad", State.State), new IState("Happy", State.State) };
            TRIODatabase database = World.Reset(States());
            TCharacter hero = World.Scene(database, "hero")[0];
            hero.ChangeState("Sad");
            World.Run(0.1f);
            TRIOSaveSystem.Save();

            // Restart keeps the save, so the new hero loads Sad. Its in-listener must run once for
            // that, and Happy's once for the manual change, with no double call.
            database = World.Restart(States());
            hero = World.Scene(database, "hero")[0];
            int sadIn = 0, happyIn = 0;
            hero.Listeners = new[] { World.Listener("Sad", () => sadIn++, null), World.Listener("Happy", () => happyIn++, null) };
            World.Run(0.1f);
            hero.ChangeState("Happy");
            World.Run(0.1f);

            Assert.Equal("Happy", hero.CurrentState.Name);
            Assert.Equal(1, sadIn);
            Assert.Equal(1, happyIn);
        }
    }
}

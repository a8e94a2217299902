/*
 * Exercises a character's marks against a database of mark templates: copying on add, blocking,
 * stacking up to a cap, influence events, removal reasons, timed expiry, timers and suppression.
 * Each test resets the world, adds templates made with World.NewMark and creates characters. It
 * then calls the character directly or advances time with World.Run, and checks the mark instances
 * and the logged events.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Sollaren.Tests
{
    public class MarkTests
    {
        [Fact]
        public void AddMarkGivesEachCharacterItsOwnCopyAndRefusesUnknownAndBlockedNames()
        {
            TRIODatabase database = World.Reset();
            database.Marks.Add(World.NewMark("Fear", influence: 2));
            database.Marks.Add(World.NewMark("Wall", blocks: new[] { "Fear" }));
            database.Marks.Add(World.NewMark("Fortress", blocks: new[] { "all" }));
            TCharacter[] characters = World.Scene(database, "hero", "foe");
            TCharacter hero = characters[0];

            // AddMark returns a per-character copy; the 5 sets the copy's influence while the
            // template keeps 2.
            Mark fear = hero.AddMark("Fear", 5);
            Assert.NotSame(database.GetMark("Fear"), fear);
            Assert.NotSame(fear, characters[1].AddMark("Fear"));
            Assert.Equal(5, fear.Influence);
            Assert.Equal(2, database.GetMark("Fear").Influence);
            Assert.Same(hero, fear.Character);
            Assert.Same(fear, hero.GetMark("Fear"));
            Assert.True(hero.TryGetMark("Fear", out Mark found) && found == fear);

            // An unknown name gives null and logs the character with the name.
            Assert.Null(hero.AddMark("Ghost"));
            Assert.Contains(World.Logs, l => l.Contains("Invalid mark name. hero(!Ghost)"));

            // Wall blocks Fear by name and Fortress blocks all, Wall included; once the blocker is
            // removed Fear can be added again.
            hero.RemoveMark("Fear");
            hero.AddMark("Wall");
            Assert.Null(hero.AddMark("Fear"));
            hero.RemoveMark("Wall");
            hero.AddMark("Fortress");
            Assert.Null(hero.AddMark("Fear"));
            Assert.Null(hero.AddMark("Wall"));
            hero.RemoveMark("Fortress");
            Assert.NotNull(hero.AddMark("Fear"));
        }

        [Fact]
        public void ReAddingAStackableMarkAddsItsBaseUpToItsMaximumAndRestartsItsTimerWhileAFixedMarkNeverChanges()
        {
            TRIODatabase database = World.Reset();
            database.Marks.Add(World.NewMark("Rage", influence: 3, max: 10, influenceType: InfluenceType.Stackable, duration: 5));
            database.Marks.Add(World.NewMark("Scar", influence: 2));
            TCharacter hero = World.Scene(database, "hero")[0];

            Mark rage = hero.AddMark("Rage");
            World.Run(1f);
            // Rage lasts 5 seconds, so after one second about 4 remain.
            Assert.InRange(rage.RemainingTime, 3.9f, 4.1f);
            // Re-adding a stackable mark returns the same instance, adds its base 3 (3 to 6) and
            // restarts its timer near 5; two more adds give 9, then 12 capped at the maximum 10.
            Assert.Same(rage, hero.AddMark("Rage"));
            Assert.Equal(6, rage.Influence);
            Assert.InRange(rage.RemainingTime, 4.9f, 5f);
            hero.AddMark("Rage");
            hero.AddMark("Rage");
            Assert.Equal(10, rage.Influence);
            Assert.True(rage.IsMax);

            // Scar isn't stackable, so re-adding, adding, setting and decreasing all leave it at
            // 2, and the mark stays.
            Mark scar = hero.AddMark("Scar");
            hero.AddMark("Scar");
            hero.AddMarkInfluence("Scar", 3);
            hero.AddMarkInfluence(scar, -1);
            hero.SetMarkInfluence("Scar", 7);
            hero.SetMarkInfluence(scar, 0);
            hero.DecreaseMarkInfluence("Scar");
            hero.DecreaseMarkInfluence("Scar", 5);
            Assert.Equal(2, scar.Influence);
            Assert.True(hero.Marked("Scar"));
        }

        [Fact]
        public void InfluenceChangesFireTheCharacterAndManagerEventsAndSpendTheMarkAtZero()
        {
            TRIODatabase database = World.Reset();
            database.Marks.Add(World.NewMark("Fear", influence: 2, max: 10, influenceType: InfluenceType.Stackable));
            TCharacter hero = World.Scene(database, "hero")[0];
            var own = new List<string>();
            var manager = new List<string>();
            // Character and manager callbacks both receive every influence change and removal; the
            // manager's also carry the character.
            hero.MarkChangedInfluenceRegister((m, i) => own.Add($"{m} {i}"));
            hero.RemoveMarkRegister((m, r) => own.Add($"{m} {r}"));
            TRIOManager.MarkInfluenceChangedRegister((c, m, i) => manager.Add($"{c}:{m} {i}"));
            TRIOManager.RemoveMarkRegister((c, m, r) => manager.Add($"{c}:{m} {r}"));

            Mark fear = hero.AddMark("Fear");
            // Trace: adding logs the start value 2; +3 gives 5 and logs 3; -1 gives 4; the sets
            // log the new values 8 and 6; the default decrease logs -2 (6 to 4), and a decrease of
            // -3 still lowers by 3, to 1.
            hero.AddMarkInfluence("Fear", 3);
            hero.AddMarkInfluence(fear, -1);
            hero.SetMarkInfluence("Fear", 8);
            hero.SetMarkInfluence(fear, 6);
            hero.DecreaseMarkInfluence("Fear");
            hero.DecreaseMarkInfluence("Fear", -3);
            Assert.Equal(1, fear.Influence);
            // Reaching zero spends the mark: it is removed with reason Spent, and the log holds no
            // influence entry for that last step.
            hero.DecreaseMarkInfluence("Fear", 1);

            Assert.False(hero.Marked("Fear", true));
            Assert.Equal(new[] { "Fear 2", "Fear 3", "Fear -1", "Fear 8", "Fear 6", "Fear -2", "Fear -3", "Fear Spent" }, own);
            Assert.Equal(own.ConvertAll(e => "hero:" + e), manager);

            // Setting a fresh copy to zero, and adding -2 to a fresh 2, also spend it, three Spent
            // removals in all, leaving no marks.
            hero.AddMark("Fear");
            hero.SetMarkInfluence("Fear", 0);
            hero.AddMark("Fear");
            hero.AddMarkInfluence("Fear", -2);
            Assert.Equal(3, own.FindAll(e => e == "Fear Spent").Count);
            Assert.Empty(hero.Marks);
        }

        [Fact]
        public void RemoveMarkClearMarksAndLiveMarks()
        {
            TRIODatabase database = World.Reset();
            database.Marks.Add(World.NewMark("Kind", IClass.Trait));
            database.Marks.Add(World.NewMark("Nap", duration: 9));
            database.Marks.Add(World.NewMark("Grow", increaseTimer: 9));
            database.Marks.Add(World.NewMark("Scar"));
            TCharacter hero = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                // Kind is a trait given at creation.
                hero = World.Character("hero", database.GetMark("Kind"));
            });
            Engine.Frame(World.Step);
            var removed = new List<string>();
            hero.RemoveMarkRegister((m, r) => removed.Add($"{m} {r}"));

            hero.AddMark("Nap");
            hero.AddMark("Grow");
            hero.AddMark("Scar");
            // LiveMarks lists the marks with a duration or timer, Nap and Grow, and leaves out
            // Scar.
            Assert.Equal(new[] { "Nap", "Grow" }, System.Array.ConvertAll(hero.LiveMarks(), m => m.Name));
            // RemoveMark reports true on the first removal and false once the mark is gone.
            Assert.True(hero.RemoveMark("Scar", Reason.Killed));
            Assert.False(hero.RemoveMark("Scar"));
            Mark kind = hero.GetMark("Kind");
            // ClearMarks removes every mark with reason Removed, Kind first, then the trait comes
            // back as a new copy.
            hero.ClearMarks();

            Assert.Equal(new[] { "Scar Killed", "Kind Removed", "Nap Removed", "Grow Removed" }, removed);
            Assert.Equal(new[] { "Kind" }, hero.Marks.ConvertAll(m => m.Name));
            Assert.NotSame(kind, hero.GetMark("Kind"));
        }

        [Fact]
        public void TimedMarksAreForgottenAndTimersChangeInfluenceEveryPeriod()
        {
            TRIODatabase database = World.Reset();
            database.Marks.Add(World.NewMark("Nap", duration: 1));
            database.Marks.Add(World.NewMark("Grow", influence: 1, max: 20, influenceType: InfluenceType.Stackable, increaseTimer: 0.5f));
            database.Marks.Add(World.NewMark("Fade", influence: 1, max: 20, influenceType: InfluenceType.Stackable, decreaseTimer: 0.5f));
            database.Marks.Add(World.NewMark("Surge", influence: 3, max: 20, influenceType: InfluenceType.Stackable, increaseTimer: 0.5f));
            TCharacter hero = World.Scene(database, "hero")[0];
            int ticks = 0;
            var removed = new List<string>();
            hero.MarkTimeTickRegister(m => ticks++);
            hero.RemoveMarkRegister((m, r) => removed.Add($"{m} {r}"));

            // Grow and Fade start at 5 and move by 1 every 0.5 seconds: at 0.9 seconds one period
            // has passed (6 and 4), at 1.1 two (7 and 3), by which time the 1 second Nap is
            // forgotten.
            hero.AddMark("Nap");
            Mark grow = hero.AddMark("Grow", 5);
            Mark fade = hero.AddMark("Fade", 5);
            Mark surge = hero.AddMark("Surge");
            World.Run(0.9f);
            Assert.True(hero.Marked("Nap"));
            // Tick counts depend on step timing, so they are checked as a range.
            Assert.InRange(ticks, 44, 46);
            Assert.Equal(6, grow.Influence);
            Assert.Equal(4, fade.Influence);
            World.Run(0.2f);
            Assert.Equal(new[] { "Nap Forgotten" }, removed);
            Assert.Equal(7, grow.Influence);
            Assert.Equal(3, fade.Influence);
            Assert.InRange(surge.Influence, 5, 9);
            Assert.True(surge.IsIncreasing);

            // Giving Surge a 0.5 second decrease timer turns it from rising to falling, and in
            // 0.55 seconds it drops by 1 to 3.
            surge.decreaseTimer(0.5f);
            Assert.False(surge.IsIncreasing);
            int before = surge.Influence;
            World.Run(0.55f);
            Assert.InRange(surge.Influence, before - 3, before - 1);
        }

        [Fact]
        public void StrongerMarksSuppressWeakerOnesUntilTheSuppressorGoesAndSuppressedMarksStopBlocking()
        {
            TRIODatabase database = World.Reset(new IState("Angry", State.State));
            // Anger feeds the Angry state and blocks Joy; Grudge blocks Hope and keeps blocking
            // while suppressed; Calm at 5 names Anger, Grudge and Pride to suppress.
            database.Marks.Add(World.NewMark("Anger", influence: 2, positive: new[] { "Angry" }, blocks: new[] { "Joy" }));
            database.Marks.Add(World.NewMark("Grudge", influence: 2, blocks: new[] { "Hope" }));
            database.GetMark("Grudge").KeepBlockingWhileSuppressed = true;
            database.Marks.Add(World.NewMark("Calm", influence: 5, suppresses: new[] { "Anger", "Grudge", "Pride" }));
            database.Marks.Add(World.NewMark("Pride", influence: 8));
            database.Marks.Add(World.NewMark("Joy"));
            database.Marks.Add(World.NewMark("Hope"));
            TCharacter hero = World.Scene(database, "hero")[0];
            var events = new List<string>();
            hero.SuppressedMarkRegister(m => events.Add($"suppressed {m}"));
            hero.ReleasedMarkRegister(m => events.Add($"released {m}"));

            Mark anger = hero.AddMark("Anger");
            hero.AddMark("Grudge");
            hero.AddMark("Pride");
            World.Run(0.1f);
            Assert.Equal(2, hero.GetStateInfluence("Angry"));
            hero.AddMark("Calm");
            World.Run(0.1f);

            // Calm's 5 outweighs Anger's 2 but not Pride's 8, so Pride stays free; suppressed
            // Anger adds nothing to Angry and counts as marked only when suppressed marks are
            // included.
            Assert.True(anger.Suppressed);
            Assert.Equal("Calm", anger.Suppressor);
            Assert.False(hero.GetMark("Pride").Suppressed);
            Assert.Equal(0, hero.GetStateInfluence("Angry"));
            Assert.False(hero.Marked("Anger"));
            Assert.True(hero.Marked("Anger", true));
            // After the refresh, suppressed Anger no longer blocks Joy, while Grudge still blocks
            // Hope.
            hero.RefreshBlockList();
            Assert.NotNull(hero.AddMark("Joy"));
            Assert.Null(hero.AddMark("Hope"));

            // Removing the suppressor releases both marks, Angry returns to 2, and the events
            // follow the order the marks were added.
            hero.RemoveMark("Calm");
            World.Run(0.1f);
            Assert.False(anger.Suppressed);
            Assert.Equal(2, hero.GetStateInfluence("Angry"));
            Assert.Equal(new[] { "suppressed Anger", "suppressed Grudge", "released Anger", "released Grudge" }, events);

            // Suppression sources are kept by name: the mark stays suppressed until every source
            // lets go, and events fire only when its state flips, so the overlapping Spell and
            // Curse give a single pair.
            anger.suppress(true, "Spell");
            Assert.True(anger.Suppressed);
            anger.suppress(false, "Spell");
            Assert.False(anger.Suppressed);
            anger.suppress(true, "Spell");
            anger.suppress(true, "Curse");
            anger.suppress(false, "Spell");
            Assert.True(anger.Suppressed);
            anger.suppress(false, "Curse");
            Assert.False(anger.Suppressed);
            Assert.Equal(new[] { "suppressed Anger", "released Anger", "suppressed Anger", "released Anger" }, events.GetRange(4, events.Count - 4));

            // Blocks can change on the instance itself: unBlock lets Joy in, and a block on all
            // keeps it out until lifted.
            hero.RemoveMark("Joy");
            anger.unBlock("Joy");
            Assert.NotNull(hero.AddMark("Joy"));
            anger.addBlock("all");
            hero.RemoveMark("Joy");
            Assert.Null(hero.AddMark("Joy"));
            anger.unBlock("all");
            Assert.NotNull(hero.AddMark("Joy"));
        }
    }
}

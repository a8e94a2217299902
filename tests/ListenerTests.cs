/*
 * Checks that a TListener bound to one character passes that character's mark events to its
 * UnityEvents. Only the event kinds in its list fire, and each waits its own delay. The test adds
 * a 0.3 second mark, lets it expire, and reads an ordered log of event strings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Sollaren.Tests
{
    public class ListenerTests
    {
        [Fact]
        public void TListenerForwardsTheChosenCharacterEventsToItsUnityEventsEachAfterItsDelay()
        {
            TRIODatabase database = World.Reset(new IState("Sad", State.State));
            database.Marks.Add(World.NewMark("Nap", duration: 0.3f));
            var seen = new List<string>();
            var achieved = new UnityEvent<Mark>();
            var tick = new UnityEvent<Mark>();
            var removed = new UnityEvent<Mark, Reason>();
            var stateChanged = new UnityEvent<string, string>();
            achieved.AddListener(m => seen.Add($"achieved {m}"));
            tick.AddListener(m => seen.Add("tick"));
            removed.AddListener((m, r) => seen.Add($"removed {m} {r}"));
            stateChanged.AddListener((o, n) => seen.Add("state"));
            TCharacter hero = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                hero = World.Character("hero");
                var listener = new GameObject("Listener").AddComponent<TListener>();
                Engine.SetField(listener, "character", hero);
                // State changes aren't in the list, so OnStateChanged stays silent although the
                // state changes below.
                listener.listener.AddRange(new[] { TListener.Listener.AchievedMark, TListener.Listener.MarkTimeTick, TListener.Listener.RemoveMark });
                Engine.SetField(listener, "delayAchievedMark", 0.5f);
                Engine.SetField(listener, "OnAchievedMark", achieved);
                Engine.SetField(listener, "MarkTimeTick", tick);
                Engine.SetField(listener, "OnRemoveMark", removed);
                Engine.SetField(listener, "OnStateChanged", stateChanged);
            });
            Engine.Frame(World.Step);

            // The tick event arrives at once on adding, while the achieved event waits its 0.5
            // second delay.
            hero.AddMark("Nap");
            Assert.Equal(new[] { "tick" }, seen);
            hero.ChangeState("Sad");
            // At 0.4 seconds the 0.3 second Nap has been forgotten but the achieved call is still
            // pending; by 0.6 seconds it has fired, last in the log.
            World.Run(0.4f);
            Assert.DoesNotContain("achieved Nap", seen);
            Assert.Contains("removed Nap Forgotten", seen);
            World.Run(0.2f);
            Assert.Equal("achieved Nap", seen[seen.Count - 1]);
            // Ticks keep coming while Nap lives, and their count depends on step timing, so it is
            // checked as a range.
            Assert.InRange(seen.FindAll(e => e == "tick").Count, 15, 17);
            Assert.DoesNotContain("state", seen);
        }
    }
}

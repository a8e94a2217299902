/*
 * Tests mark scripts: a Console holds one command per line, such as AddMark("Fear"), plus if(...)
 * blocks ended by a lone }, and runs when its mark meets the given CommandCondition. Bracketed
 * placeholders such as [influence] or [int:var=hp] are filled from the mark and its character.
 * Database gives each test the same variables (Name, hp 10, speed 2.5) and the marks Fear and
 * Doubt. Scripted wraps a script in a stackable mark of influence 2 and maximum 30. Each test adds
 * marks, runs time with World.Run and checks variables, states, influences and World.Logs.
 */
using Xunit;

namespace Sollaren.Tests
{
    public class ConsoleTests
    {
        static TRIODatabase Database(params IState[] states)
        {
            TRIODatabase database = World.Reset(states);
            database.Variables.Add(new Variable("Name") { Type = VariableType.String, StringValue = "someone" });
            database.Variables.Add(new Variable("hp") { Type = VariableType.Int, IntValue = 10 });
            database.Variables.Add(new Variable("speed") { Type = VariableType.Float, FloatValue = 2.5f });
            database.Marks.Add(World.NewMark("Fear", influence: 1, max: 20, influenceType: InfluenceType.Stackable));
            database.Marks.Add(World.NewMark("Doubt"));
            return database;
        }

        /// <summary>
        /// Carriage returns are stripped, so the script's lines end in a bare newline whatever line
        /// endings this file was saved with.
        /// </summary>
        static Mark Scripted(string name, Console.CommandCondition condition, string script, float duration = -1)
        {
            return World.NewMark(name, influence: 2, max: 30, influenceType: InfluenceType.Stackable, duration: duration, console: new Console(script.Replace("\r", ""), condition));
        }

        [Fact]
        public void AMarksScriptRunsItsCommandsAndIfBlocksOnTheMarkItsCharacterAndTheSpouseWhenItIsAchieved()
        {
            TRIODatabase database = Database(new IState("Sad", State.State));
            // Runs on achievement: [influence] becomes 2, the placeholders read hp as 10, and the
            // SetSpouse line writes to the mark's spouse.
            database.Marks.Add(Scripted("Wound", Console.CommandCondition.Achieved, @"SetDescription(""Hit [influence] times"")
SetVariable(int,[hp], 3)
SetSpouseVariable(int,[hp], [int:var=hp])
AddMark(""Fear"")
SetState(""Sad"")
TRIOMessage(""hurt"")
if([int:var=hp] == 10)
Log(""full health"")
}
if(Marked(""Fear""))
Log(""already afraid"")
}"));
            TCharacter[] characters = World.Scene(database, "hero", "friend");
            TCharacter hero = characters[0], friend = characters[1];
            // The friend starts at 7, so the spouse write is visible when 10 replaces it.
            friend.SetVariable("hp", 7);
            string message = null;
            TRIOManager.OnMessageRegister((m, s) => message = $"{m} from {s}");

            // setSpouse returns the mark and links friend before the script runs; the next line
            // shows the script has not run inside AddMark.
            Mark wound = hero.AddMark("Wound").setSpouse(friend);
            Assert.Equal(10, hero.GetVariable<int>("hp"));
            World.Run(0.1f);

            // Scripted gives influence 2, so [influence] becomes 2.
            Assert.Equal("Hit 2 times", wound.Description);
            Assert.Equal(3, hero.GetVariable<int>("hp"));
            // The friend gets 10, not 3, because [int:var=hp] took the hero's hp before
            // SetVariable changed it; the hp == 10 block logs for the same reason.
            Assert.Equal(10, friend.GetVariable<int>("hp"));
            Assert.True(hero.Marked("Fear"));
            Assert.Equal("Sad", hero.CurrentState.Name);
            Assert.Equal("hurt from Wound", message);
            Assert.Contains("full health", World.Logs);
            // Fear is marked after the run, yet the Marked("Fear") block logs nothing.
            Assert.DoesNotContain("already afraid", World.Logs);
        }

        [Fact]
        public void NumbersAfterACommaSignedInfluencesAndUnBlockAllAreReadWhole()
        {
            TRIODatabase database = Database(new IState("Stun", State.State), new IState("Daze", State.State));
            // The numbers after the comma are read whole: a 10 s Stun, Fear at influence 15, and
            // Blow's own influence going from 2 by +5 and -3 to 4, with its maximum set to 25.
            database.Marks.Add(Scripted("Blow", Console.CommandCondition.Achieved, @"TemporaryState(""Stun"", 10)
AddMarkWithInfluence(""Fear"", 15)
AddInfluence(5)
AddInfluence(-3)
SetMax(25)"));
            // A decimal duration: Daze should last 2.5 s.
            database.Marks.Add(Scripted("Tap", Console.CommandCondition.Achieved, @"TemporaryState(""Daze"", 2.5)"));
            // Seal blocks all marks, yet its own script lifts the block with UnBlock("all"), so
            // other can still gain Doubt.
            database.Marks.Add(World.NewMark("Seal", blocks: new[] { "all" }, console: new Console(@"UnBlock(""all"")", Console.CommandCondition.Achieved)));
            TCharacter[] characters = World.Scene(database, "hero", "other");
            TCharacter hero = characters[0], other = characters[1];

            Mark blow = hero.AddMark("Blow");
            other.AddMark("Tap");
            other.AddMark("Seal");
            // At 2.3 s both temporary states are still on.
            World.Run(2.3f);
            Assert.Equal(15, hero.GetMark("Fear").Influence);
            Assert.Equal(4, blow.Influence);
            Assert.Equal(25, blow.MaxInfluence);
            Assert.Equal("Stun", hero.CurrentState.Name);
            Assert.Equal("Daze", other.CurrentState.Name);
            // 2.7 s have now passed, beyond Daze's 2.5 s, so other is back to Normal while the 10
            // s Stun remains.
            World.Run(0.4f);
            Assert.Equal("Normal", other.CurrentState.Name);
            Assert.NotNull(other.AddMark("Doubt"));
            // 10.2 s in total, past Stun's 10 s.
            World.Run(7.5f);
            Assert.Equal("Normal", hero.CurrentState.Name);
        }

        [Fact]
        public void ComparisonsNegationsAndReasonsDecideWhetherABlockRuns()
        {
            TRIODatabase database = Database();
            // Calm suppresses Doubt; only scared gets Calm, so only scared's Doubt counts as
            // suppressed.
            database.Marks.Add(World.NewMark("Calm", influence: 5, suppresses: new[] { "Doubt" }));
            database.Marks.Add(Scripted("Check", Console.CommandCondition.Achieved, @"if([int:var=hp] >= 10)
Log(""[string:var=Name] hp at least 10"")
}
if([int:var=hp] <= 9)
Log(""[string:var=Name] hp at most 9"")
}
if([float:var=speed] >= 2.5)
Log(""[string:var=Name] fast"")
}
if([float:var=speed] <= 1)
Log(""[string:var=Name] slow"")
}
if(!Marked(""Fear""))
Log(""[string:var=Name] fearless"")
}
if(!Suppressed(""Doubt""))
Log(""[string:var=Name] doubt is free"")
}"));
            // Runs on removal; Nap lasts 0.2 s, and the expected logs show that running out gives
            // the reason Forgotten.
            database.Marks.Add(Scripted("Nap", Console.CommandCondition.Removed, @"if(Reason == ""Forgotten"")
Log(""[string:var=Name] forgot"")
}
if(Reason != ""Forgotten"")
Log(""[string:var=Name] lost it otherwise"")
}", duration: 0.2f));
            TCharacter[] characters = World.Scene(database, "calm", "scared");
            TCharacter calm = characters[0], scared = characters[1];
            calm.SetVariable("Name", "calm");
            scared.SetVariable("Name", "scared");
            scared.SetVariable("hp", 4);
            calm.AddMark("Doubt");
            scared.AddMark("Doubt");
            scared.AddMark("Calm");
            scared.AddMark("Fear");
            // Lets Calm's suppression of Doubt take hold before Check runs.
            World.Run(0.1f);

            calm.AddMark("Check");
            scared.AddMark("Check");
            calm.AddMark("Nap");
            scared.AddMark("Nap");
            // An explicit reason, Killed, so scared takes the != branch; its line comes first in
            // the expected logs, ahead of both Check scripts.
            scared.RemoveMark("Nap", Reason.Killed);
            World.Run(0.3f);

            // calm has hp 10, speed 2.5, no Fear and a free Doubt, so four lines; scared has hp 4,
            // speed 2.5, Fear and a Doubt suppressed by Calm, so two. calm forgot comes last, once
            // the 0.3 s run passes Nap's 0.2 s.
            Assert.Equal(new[]
            {
                "scared lost it otherwise", "calm hp at least 10", "calm fast", "calm fearless", "calm doubt is free",
                "scared hp at most 9", "scared fast", "calm forgot",
            }, World.Logs.FindAll(l => l.StartsWith("calm ") || l.StartsWith("scared ")));
        }

        [Fact]
        public void OnlyAnIfThatStartsAConditionBeginsABlock()
        {
            TRIODatabase database = Database(new IState("Gifted", State.State));
            // SetDescription's text holds "if" inside "Life"; that text must not open a block,
            // while the real if line does and is skipped, since hp is 10.
            database.Marks.Add(Scripted("Talent", Console.CommandCondition.Achieved, @"AddPositiveState(""Gifted"")
SetDescription(""Life is hard"")
if([int:var=hp] == 99)
Log(""never"")
}
Log(""done"")"));
            TCharacter hero = World.Scene(database, "hero")[0];

            Mark talent = hero.AddMark("Talent");
            World.Run(0.1f);

            Assert.Contains("Gifted", talent.PositiveStates);
            Assert.Equal("Life is hard", talent.Description);
            // The positive state the script adds gets the mark's influence, 2 from Scripted.
            Assert.Equal(2, hero.GetStateInfluence("Gifted"));
            Assert.Contains("done", World.Logs);
            Assert.DoesNotContain("never", World.Logs);
        }
    }
}

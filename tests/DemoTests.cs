/*
 * Build sets up a town: a player named Aria, some NPCs, optionally the talk components, a hidden
 * Jail object handed to RandomEvents, and the menu UI, then runs one frame. Random.InitState(1)
 * fixes the random sequence, so the NPC names and events come out the same on each run. The Chat
 * property reads the chat lines as plain text, which the marriage, death and save tests compare
 * exactly. The other tests build their own scenes to check cube colours, zones, the walking agent
 * and reloading the whole scene.
 */
using System.Collections.Generic;
using System.Linq;
using Sollaren.Demo;
using Sollaren.Example;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Sollaren.Tests
{
    /// <summary>
    /// The demo game's scripts on the example's database, whose marks carry its console scripts.
    /// </summary>
    public class DemoTests
    {
        sealed class Town
        {
            public TCharacter Player;
            public List<TCharacter> Npcs = new List<TCharacter>();
            public GameObject Jail;
            public TRIOUI Ui;

            /// <summary>
            /// Reads every text under the chat content, inactive ones too, skips the first one
            /// found, and strips rich-text tags so lines compare as plain text.
            /// </summary>
            public List<string> Chat => Ui.chatMenu.content.GetComponentsInChildren<TMP_Text>(true).Skip(1).Select(t => t.GetParsedText()).ToList();
        }

        static Town Build(int npcs, bool talk = false)
        {
            // The database Reset returns is destroyed at once; the one used comes from
            // DemoScene.Database.
            Object.DestroyImmediate(World.Reset());
            // Fixes the random sequence, so RandomEvents picks the same names and events on each
            // run.
            Random.InitState(1);
            TRIODatabase database = DemoScene.Database();
            var town = new Town();
            Engine.Build(() =>
            {
                World.Manager(database);
                town.Player = Named(World.Character("player"), "Aria", true);
                if (talk)
                {
                    town.Player.gameObject.AddComponent<Behaviour.TTalk>();
                    var lips = new GameObject("Mouth").AddComponent<Behaviour.TLips>();
                    lips.transform.SetParent(town.Player.transform, false);
                    // The lips are set to speak in the Normal state.
                    lips.activeState = "Normal";
                    lips.canSpeak = true;
                }
                // Placeholder names; the first test shows RandomEvents replacing them.
                for (int i = 0; i < npcs; i++) town.Npcs.Add(Named(World.Character("npc" + i), "Npc" + i, false));
                town.Jail = new GameObject("Jail");
                // Starts hidden; RandomEvents shows it while the player is jailed, as the third
                // test checks.
                town.Jail.SetActive(false);
                new GameObject("Random Events").AddComponent<RandomEvents>().jailSpriteObject = town.Jail;
                town.Ui = Menu.Build(town.Player);
            });
            Engine.Frame(World.Step);
            return town;
        }

        static TCharacter Named(TCharacter character, string name, bool player)
        {
            // Name and player flag go into override values, the character's own values rather than
            // the database's.
            character.Variables.Add(new Variable("Name") { Type = VariableType.String, StringOverrideValue = name });
            character.Variables.Add(new Variable("IsPlayer") { Type = VariableType.Bool, BoolIntOverrideValue = player ? 1 : 0 });
            return character;
        }

        [Fact]
        public void RandomEventsNamesTheNpcsThenJailsSickensOrMarriesLivingCharactersEveryFewSeconds()
        {
            Town town = Build(3);
            // With seed 1, Npc0 to Npc2 get these names, while the player keeps Aria.
            Assert.Equal(new[] { "Aria", "Berengar", "Rosaline", "Janeta" },
                TRIOManager.Instance.Characters.Select(c => c.GetVariable<string>("Name")));

            // The first delay falls between 3 and 9 s, so nothing happens in the first 2.9 s.
            Assert.InRange(TRIOUtils.Coroutines["RandomEvents"].delay, 3f, 9f);
            var events = new List<string>();
            TRIOManager.AchievedMarkRegister((c, m) =>
            {
                // Notes each event mark with the game time in whole seconds.
                if (m == "Jailed" || m == "Sick" || m == "Married") events.Add($"{Time.time:F0} {m}");
            });
            World.Run(2.9f);
            Assert.Empty(events);
            World.Run(60f);
            // Later delays fall between 4 and 12 s; the test allows 3 to 30 events over the 60 s.
            Assert.InRange(TRIOUtils.Coroutines["RandomEvents"].delay, 4f, 12f);
            Assert.InRange(events.Count, 3, 30);
            Assert.Contains(town.Chat, l => l.Contains("thrown in jail") || l.Contains("fell sick") || l.Contains(" married "));

            // With every character dead, 13 s, longer than the largest delay of 12 s, must pass
            // with no event and no exception logged.
            TRIOManager.Instance.Characters.ForEach(c => c.SetVariable("Death", true));
            events.Clear();
            World.Logs.Clear();
            World.Run(13f);
            Assert.Empty(events);
            Assert.DoesNotContain(World.Logs, l => l.Contains("Exception"));
        }

        [Fact]
        public void MarriageJoinsTwoSingleCharactersAndDivorceSeparatesThem()
        {
            Town town = Build(3);
            TCharacter a = town.Npcs[0], b = town.Npcs[1], c = town.Npcs[2];

            // A character can't marry itself.
            Marriage.Married(a, a);
            Assert.False(a.Marked("Married"));
            Marriage.Married(a, b);
            // b is married already, so c stays single.
            Marriage.Married(c, b);
            Assert.Same(b, a.GetMark("Married").Spouse);
            Assert.Same(a, b.GetMark("Married").Spouse);
            Assert.False(c.Marked("Married"));

            Marriage.Divorce(b);
            Assert.False(a.Marked("Married"));
            Assert.False(b.Marked("Married"));
            // With Married gone from the database, a new marriage can't take place.
            TRIODatabase.Instance.Marks.RemoveAll(m => m.Name == "Married");
            Marriage.Married(a, c);
            Assert.False(a.Marked("Married", true));
            // Only the one marriage and the divorce reached the chat; Npc0 and Npc1 are named
            // Berengar and Rosaline by then, and the divorce line names b first.
            Assert.Equal(new[] { "[Event] » Berengar married Rosaline.", "[Event] » Rosaline and Berengar are divorced." }, town.Chat);
        }

        [Fact]
        public void MarkMessagesJailThePlayerAndADeathDivorcesTheSpouseAndEndsTheLiveMarks()
        {
            Town town = Build(2);
            TCharacter npc = town.Npcs[0], spouse = town.Npcs[1];

            // The player's Jailed mark shows the Jail object after a run, and removing the mark
            // hides it again.
            town.Player.AddMark("Jailed");
            World.Run(0.1f);
            Assert.True(town.Jail.activeSelf);
            town.Player.RemoveMark("Jailed");
            World.Run(0.1f);
            Assert.False(town.Jail.activeSelf);

            Marriage.Married(npc, spouse);
            npc.AddMark("Sick");
            npc.AddMark("Jailed");
            // Setting Sick to influence 4 ends in death within one 0.1 s run: Death is set, Died
            // is added, Sick and Jailed are gone and the spouse loses Married.
            npc.SetMarkInfluence("Sick", 4);
            World.Run(0.1f);

            Assert.True(npc.GetVariable<bool>("Death"));
            Assert.True(npc.Marked("Died"));
            Assert.False(npc.Marked("Sick"));
            Assert.False(npc.Marked("Jailed"));
            Assert.False(spouse.Marked("Married"));
            Assert.Contains("[Event] » Since Berengar has died, Rosaline is single again.", town.Chat);
            Assert.Contains("Berengar has died.", town.Chat);
        }

        [Fact]
        public void SpeechIsWrittenToTheLogAndSavingAndLoadingToTheChat()
        {
            Town town = Build(0, true);
            // The {==1} part is not spoken, so the log line ends in Hi; a call with nothing else
            // logs the character as Waiting.
            town.Player.Speak("Hi{==1}");
            town.Player.Speak("{==1}");
            World.Run(2f);
            // Save and Load each post one line to the chat, and nothing else reaches it in this
            // test.
            TRIOSaveSystem.Save();
            TRIOSaveSystem.Load();

            Assert.Contains("Character(player) says: Hi", World.Logs);
            Assert.Contains("Character(player) is: Waiting", World.Logs);
            Assert.Equal(new[] { "The game has been successfully saved.", "The last save is loaded." }, town.Chat);
        }

        [Fact]
        public void ACubeTakesTheColourOfItsBirthMarkWhenGainedAndWhenLoaded()
        {
            Object.DestroyImmediate(World.Reset());
            TRIODatabase database = DemoScene.Database();
            TCharacter cube = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                // Born Pink is given at creation; CubeCharacter, added next beside a MeshRenderer,
                // paints the renderer.
                cube = World.Character("cube", database.GetMark("Born Pink"));
                cube.gameObject.AddComponent<MeshRenderer>();
                cube.gameObject.AddComponent<CubeCharacter>();
            });
            World.Run(0.1f);
            Renderer renderer = cube.GetComponent<Renderer>();
            // Compared as text, whose three decimals keep tiny float differences out of the match.
            Assert.Equal(new Color(1f, 0f, 0.7591519f).ToString(), renderer.material.color.ToString());

            cube.AddMark("Married");
            // Gaining another mark leaves the colour as it was.
            Assert.Equal(new Color(1f, 0f, 0.7591519f).ToString(), renderer.material.color.ToString());
            TRIOSaveSystem.Save();
            // White before loading, so the pink afterwards must come from the loaded mark.
            renderer.material.color = Color.white;
            TRIOSaveSystem.Load();
            World.Run(0.1f);
            Assert.Equal(new Color(1f, 0f, 0.7591519f).ToString(), renderer.material.color.ToString());
        }

        [Fact]
        public void ACharacterInsideAZoneIsLastSeenThere()
        {
            Object.DestroyImmediate(World.Reset());
            TRIODatabase database = DemoScene.Database();
            TCharacter walker = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                walker = World.Character("walker");
                walker.gameObject.AddComponent<BoxCollider>();
                foreach (var (name, x) in new[] { ("Market", 0f), ("Harbor", 100f) })
                {
                    var zone = new GameObject(name);
                    // Zones at x 0 and 100, each a trigger box of size 10, so each covers 5 on
                    // either side of its centre.
                    zone.transform.position = new Vector3(x, 0, 0);
                    zone.AddComponent<BoxCollider>().isTrigger = true;
                    zone.GetComponent<BoxCollider>().size = new Vector3(10, 10, 10);
                    zone.AddComponent<Zone>();
                }
            });
            World.Run(0.1f);
            // The walker starts at the origin, inside Market.
            Assert.Equal("Market", walker.GetMark("Last Seen At").Description);

            // x 50 is outside both boxes, so the last zone seen stays Market.
            walker.transform.position = new Vector3(50, 0, 0);
            World.Run(0.1f);
            Assert.Equal("Market", walker.GetMark("Last Seen At").Description);
            // 3 and 2 off Harbor's centre, within its 5, so Harbor is now recorded.
            walker.transform.position = new Vector3(103, 0, 2);
            World.Run(0.1f);
            Assert.Equal("Harbor", walker.GetMark("Last Seen At").Description);
        }

        [Fact]
        public void TheAgentWalksToWholeUnitPointsInTheSquareAndPicksANewOneOnArrival()
        {
            World.Reset();
            NavMeshAgent agent = null;
            Engine.Build(() =>
            {
                agent = new GameObject("Walker").AddComponent<NavMeshAgent>();
                agent.speed = 10f;
                agent.gameObject.AddComponent<CharacterNavigate>();
            });
            Engine.Frame(World.Step);
            Vector3 first = agent.destination;
            World.Run(1f);
            // At speed 10 the agent is 10.2 from the origin, to two decimals, after the first
            // frame and 1 s.
            Assert.Equal(10.2f, Vector3.Distance(Vector3.zero, agent.transform.position), 2);

            var seen = new List<Vector3> { first };
            for (int i = 0; i < 20; i++)
            {
                // Placing the agent on its destination counts as arrival, so the next frame picks
                // another point.
                agent.transform.position = agent.destination;
                Engine.Frame(World.Step);
                seen.Add(agent.destination);
            }
            // Every point lies at y 0, with whole x and z no more than 160 from the origin.
            Assert.All(seen, d => Assert.True(d.y == 0 && d.x == Mathf.Round(d.x) && d.z == Mathf.Round(d.z) && Mathf.Abs(d.x) <= 160 && Mathf.Abs(d.z) <= 160));
            // More than 15 distinct among the 21 points, so picks seldom repeat.
            Assert.True(seen.Distinct().Count() > 15);
        }

        [Fact]
        public void TheReloadSceneButtonRebuildsTheCharactersKeepsOneManagerAndResumesTime()
        {
            Object.DestroyImmediate(World.Reset());
            // Registers the demo scene as scene 0, which the reload button loads again.
            Engine.Scenes.Add(DemoScene.Build);
            Engine.LoadScene(0);
            Engine.Frame(World.Step);
            TRIOManager manager = TRIOManager.Instance;
            TCharacter aria = manager.Characters[0];

            // Escape stops time (timeScale 0), and the Reload Scene button is then clicked through
            // the pointer.
            Engine.PressKey(KeyCode.Escape);
            Engine.Frame(World.Step);
            Assert.Equal(0f, Time.timeScale);
            Pointer.Click("Reload Scene");
            Engine.Frame(World.Step);
            World.Run(0.1f);

            // The manager object outlives the reload, while the character made before it compares
            // equal to null.
            Assert.Same(manager, TRIOManager.Instance);
            Assert.True(aria == null);
            // Six characters rebuilt, Aria first again, time resumed, and only one root object
            // holding a TRIOManager.
            Assert.Equal(6, manager.Characters.Count);
            Assert.Equal("Aria", manager.Characters[0].GetVariable<string>("Name"));
            Assert.Equal(1f, Time.timeScale);
            Assert.Single(Engine.Roots(), r => r.GetComponent<TRIOManager>() != null);
            Assert.DoesNotContain(World.Logs, l => l.Contains("couldn't be started"));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Sollaren.Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Sollaren.Tests
{
    /// <summary>
    /// The menu and chat log as the example builds them: Escape, Backspace, Tab, M, F5, F9 and C.
    /// </summary>
    public class UiTests
    {
        /// <summary>
        /// Holds the menu and the characters built for one test, keyed by their lower-case ids.
        /// </summary>
        sealed class Game
        {
            public TRIOUI Ui;
            public Dictionary<string, TCharacter> Characters = new Dictionary<string, TCharacter>();

            public TCharacter this[string id] => Characters[id];

            /// <summary>
            /// The visible texts under an object of the menu, tags removed.
            /// </summary>
            public List<string> Texts(GameObject under) => Pointer.Visible<TMP_Text>(t => t.alpha > 0 && t.text.Length > 0)
                .Where(t => t.transform.IsChildOf(under.transform)).Select(t => t.GetParsedText()).ToList();
        }

        static TRIODatabase Database()
        {
            TRIODatabase database = World.Reset(new IState("Angry", State.State), new IState("Happy", State.State),
                new IState("Luck", State.State) { percentNumber = true }, new IState("Serenity", State.Trait));
            database.Variables.Add(new Variable("Name") { Type = VariableType.String });
            database.Variables.Add(new Variable("Death") { Type = VariableType.Bool });
            database.Variables.Add(new Variable("Gold") { Type = VariableType.Int, IntValue = 9 });
            database.Variables.Add(new Variable("Speed") { Type = VariableType.Float, FloatValue = 2.5f });
            // Rage adds 3 Angry per stack and triggers Angry at 3. One stack already reaches the
            // threshold, so Bob's state reads ANGRY.
            database.Marks.Add(World.NewMark("Rage", influence: 3, influenceType: InfluenceType.Stackable, increaseTimer: 60, positive: new[] { "Angry" }, triggerState: "Angry", threshold: 3));
            database.Marks.Add(World.NewMark("Chill", decreaseTimer: 60, negative: new[] { "Angry" }));
            database.Marks.Add(World.NewMark("Doubt", negative: new[] { "Happy" }));
            // 75.5 s shows as "Remaining Time: 01:15s" because the fraction is dropped, as
            // TimeSpan(2.5f) gives "2".
            database.Marks.Add(World.NewMark("Nap", duration: 75.5f, positive: new[] { "Luck" }));
            // Calm suppresses Doubt. Doubt still lists, with "Suppressed by Calm" and its
            // Happy(-1) struck through.
            database.Marks.Add(World.NewMark("Calm", IClass.Trait, influence: 5, suppresses: new[] { "Doubt" }, positive: new[] { "Serenity" }));
            database.Marks.Add(World.NewMark("Kind", IClass.Trait));
            // This replaces "Rage happened.". A character name in it becomes a link, as asserted
            // on the Rage entry.
            database.GetMark("Rage").setDescription("Fights with Amy");
            return database;
        }

        /// <summary>
        /// Bob (the main character), Amy and zed, the menu, and the first frame.
        /// </summary>
        static Game Build(TRIODatabase database, System.Action<TRIOUI> setup = null, params string[] names)
        {
            var game = new Game();
            // Bob comes first and is the only name the menu takes as main character.
            if (names.Length == 0) names = new[] { "Bob", "Amy", "zed" };
            Engine.Build(() =>
            {
                World.Manager(database);
                foreach (string name in names)
                {
                    // The id and the dictionary key are lower-case, while the Name variable keeps
                    // the given case for display.
                    TCharacter c = World.Character(name.ToLower());
                    c.Variables.Add(new Variable("Name") { Type = VariableType.String, StringOverrideValue = name });
                    game.Characters[name.ToLower()] = c;
                }
                // Without a "bob" there is no main character. The "Solo" build relies on this.
                game.Ui = Menu.Build(names.Length > 0 && game.Characters.ContainsKey("bob") ? game["bob"] : null);
                // Runs inside the build, so listeners and fields such as maxLogCount are set
                // before the first frame.
                setup?.Invoke(game.Ui);
            });
            Engine.Frame(World.Step);
            return game;
        }

        /// <summary>
        /// One frame after the press lets the menu read the key.
        /// </summary>
        static void Key(KeyCode key)
        {
            Engine.PressKey(key);
            Engine.Frame(World.Step);
        }

        /// <summary>
        /// Returns the active pages in a fixed order, so a test can assert exactly one open page.
        /// </summary>
        static GameObject[] Pages(TRIOUI ui) => new[] { ui.mainMenu, ui.characterMenu, ui.stateMenu, ui.traitMenu }.Where(p => p.activeSelf).ToArray();

        [Fact]
        public void MenuKeysOpenOnePageAtATimeBlurAndPauseWhileOpenAndStepBack()
        {
            var seen = new List<string>();
            Game game = Build(Database(), ui =>
            {
                ui.onOpenMenu.AddListener(() => seen.Add("open"));
                ui.onCloseMenu.AddListener(() => seen.Add("close"));
            });
            TRIOUI ui = game.Ui;
            Material blur = ui.bgImage.material;

            Key(KeyCode.Escape);
            Assert.Equal(MenuState.Menu, ui.menuState);
            Assert.Equal(new[] { ui.mainMenu }, Pages(ui));
            Assert.Equal(0f, Time.timeScale);
            // Time is frozen here, so the blur must advance on unscaled time to reach 0.5 within
            // 0.3 s.
            World.Run(0.3f);
            Assert.Equal(0.5f, blur.GetFloat("_Size"));
            Key(KeyCode.Escape);
            Assert.Equal(MenuState.Closed, ui.menuState);
            Assert.Empty(Pages(ui));
            Assert.Equal(1f, Time.timeScale);
            World.Run(0.3f);
            Assert.Equal(0f, blur.GetFloat("_Size"));

            // Tab toggles the character list directly, skipping the main menu.
            Key(KeyCode.Tab);
            Assert.Equal(new[] { ui.characterMenu }, Pages(ui));
            Key(KeyCode.Tab);
            Assert.Equal(MenuState.Closed, ui.menuState);
            Key(KeyCode.Escape);
            Pointer.Click("Characters");
            Engine.Frame(World.Step);
            Assert.Equal(new[] { ui.characterMenu }, Pages(ui));
            Key(KeyCode.Backspace);
            Pointer.Click("Close");
            Engine.Frame(World.Step);
            Assert.Equal(MenuState.Closed, ui.menuState);
            Assert.Equal(1f, Time.timeScale);
            // A close must not start a coroutine on an object it has just deactivated.
            Assert.DoesNotContain(World.Logs, l => l.Contains("couldn't be started"));

            Key(KeyCode.M);
            Assert.Equal(MenuState.Events, ui.menuState);
            Assert.True(ui.rightMenu.activeSelf);
            Assert.Equal("BOB", ui.characterNameField.text);
            // Backspace steps back one level per press: Events, then character list, then main
            // menu, then closed.
            Key(KeyCode.Backspace);
            Assert.Equal(new[] { ui.characterMenu }, Pages(ui));
            Assert.False(ui.rightMenu.activeSelf);
            Key(KeyCode.Backspace);
            Assert.Equal(new[] { ui.mainMenu }, Pages(ui));
            Key(KeyCode.Backspace);
            Assert.Equal(MenuState.Closed, ui.menuState);
            Key(KeyCode.M);
            Key(KeyCode.M);
            Assert.Equal(MenuState.Closed, ui.menuState);
            // There are five pairs: Escape/Escape, Tab/Tab, Escape…Close, M…Backspace×3 and M/M.
            // Moving between pages inside the menu raises no events.
            Assert.Equal(new[] { "open", "close", "open", "close", "open", "close", "open", "close", "open", "close" }, seen);

            // An unconfigured button name logs both errors each frame and leaves the menu closed
            // rather than throwing.
            ui.characterListKey = new TRIOKey { key = KeyCode.Tab, button = "Nope" };
            Engine.Frame(World.Step);
            Assert.Equal(MenuState.Closed, ui.menuState);
            Assert.Contains(World.Logs, l => l.Contains("Button Name not found.") && l.Contains("Input Button Nope is not setup."));
        }

        [Fact]
        public void TheCharacterListSortsByNameKeepsTheMainCharacterFirstFiltersBySearchAndSelectsOnClick()
        {
            Game game = Build(Database());
            Key(KeyCode.Tab);
            // Bob stays first as main character even though AMY sorts before BOB.
            Assert.Equal(new[] { "BOB", "AMY", "ZED" }, game.Texts(game.Ui.characterMenu));
            Assert.False(game.Ui.noCharacterLabel.activeSelf);

            // The search matches only AMY. Clearing it restores the full list.
            Pointer.Type("A");
            Assert.Equal(new[] { "AMY" }, game.Texts(game.Ui.characterMenu));
            Pointer.Type("");
            Pointer.Click("ZED");
            Engine.Frame(World.Step);
            Assert.Equal("ZED", game.Ui.characterNameField.text);
            Assert.Equal(MenuState.Events, game.Ui.menuState);

            game = Build(Database(), null, "Solo");
            // With every character destroyed, the list is empty and the "no character" label
            // shows.
            foreach (TCharacter c in game.Characters.Values) Object.DestroyImmediate(c.gameObject);
            Key(KeyCode.Tab);
            Assert.True(game.Ui.noCharacterLabel.activeSelf);
        }

        [Fact]
        public void ACharactersPageShowsItsMarksStatesAndStatsAndFollowsTheirChanges()
        {
            Game game = Build(Database());
            TCharacter bob = game["bob"];
            // Each mark is added once. Rage's single stack of 3 already meets its threshold of 3.
            foreach (string mark in new[] { "Rage", "Chill", "Doubt", "Nap", "Calm" }) bob.AddMark(mark);
            // 4 overrides the database default of 9. Speed keeps its default of 2.5.
            bob.SetVariable("Gold", 4);
            World.Run(0.1f);

            game.Ui.SelectCharacter(bob);
            Engine.Frame(World.Step);
            Assert.Equal(MenuState.Events, game.Ui.menuState);
            Assert.Equal("ANGRY", game.Ui.stateField.text);
            // Events keep the order they were added in. ▲ and ▼ mark the increase and decrease
            // timers. The trait Calm is not on this page, and the "Traits" button text comes last.
            Assert.Equal(new[]
            {
                "Rage(3) ▲", "Fights with Amy", "Angry(+3)", "Triggers the Angry",
                "Chill ▼", "Chill happened.", "Angry(-1)",
                "Doubt", "Doubt happened.", "Happy(-1)", "Suppressed by Calm",
                "Nap", "Nap happened.", "Luck(+1)", "Remaining Time: 01:15s", "Traits",
            }, game.Texts(game.Ui.stateMenu));
            // The parent's child 1 is the Rage entry, whose description text links Amy by her id.
            Assert.Contains("<link=amy>Amy</link>", game.Ui.eventContent.transform.parent.GetChild(1).GetComponentsInChildren<TextMeshProUGUI>()[1].text);
            Assert.Contains("<s>Happy(-1)</s>", game.Ui.eventContent.transform.parent.GetChild(3).GetComponentsInChildren<TextMeshProUGUI>()[2].text);
            // Angry +2 is Rage +3 plus Chill -1. Luck is a percent state and shows as "+%1".
            // Serenity +5 comes from the trait Calm. Happy is absent because Doubt is suppressed.
            Assert.Equal(new[] { "BOB", "ANGRY", "Angry +2", "Luck +%1", "Serenity +5", "Bob: gold 4, speed 2.5" },
                game.Texts(game.Ui.rightMenu).Concat(game.Texts(game.Ui.statsMenu)));

            bob.RemoveMark("Chill");
            bob.AddMark("Kind");
            World.Run(0.2f);
            Assert.DoesNotContain("Chill ▼", game.Texts(game.Ui.stateMenu));
            // One child of the parent is not an entry. The three left are Rage, Doubt and Nap.
            Assert.Equal(3, game.Ui.eventContent.transform.parent.childCount - 1);
            // With Chill gone, only Rage's +3 counts toward Angry.
            Assert.Contains("Angry +3", game.Texts(game.Ui.rightMenu));
            Pointer.Click("Traits");
            Engine.Frame(World.Step);
            Assert.Equal(new[] { "Calm(5)", "Calm happened.", "Serenity(+5)", "Kind", "Kind happened.", "Events" }, game.Texts(game.Ui.traitMenu));
            Pointer.Click("Events");
            Engine.Frame(World.Step);
            Assert.Equal(MenuState.Events, game.Ui.menuState);

            // The change takes effect on the next SelectCharacter.
            game.Ui.showSuppressedMarks = false;
            game.Ui.SelectCharacter(bob);
            Engine.Frame(World.Step);
            Assert.DoesNotContain("Doubt", game.Texts(game.Ui.stateMenu));

            game.Ui.SelectCharacter(game["amy"]);
            Assert.Equal(MenuState.Events, game.Ui.menuState);
            Assert.True(game.Ui.noEventLabel.activeSelf);
            // The label follows Amy's marks within one frame, without selecting her again.
            game["amy"].AddMark("Nap");
            Engine.Frame(World.Step);
            Assert.False(game.Ui.noEventLabel.activeSelf);
            game["amy"].RemoveMark("Nap");
            Engine.Frame(World.Step);
            Assert.True(game.Ui.noEventLabel.activeSelf);
            game["amy"].AddMark("Nap");
            game["amy"].AddMark("Kind");
            game.Ui.SelectCharacter(game["amy"]);
            TRIOSaveSystem.Save();
            game["amy"].RemoveMark("Nap");
            game["amy"].RemoveMark("Kind");
            Engine.Frame(World.Step);
            Assert.True(game.Ui.noEventLabel.activeSelf);
            Assert.True(game.Ui.noTraitLabel.activeSelf);
            // Loading brings back the marks saved before removal, and the page refreshes.
            TRIOSaveSystem.Load();
            Engine.Frame(World.Step);
            Assert.Contains("Nap", game.Texts(game.Ui.stateMenu));
        }

        [Fact]
        public void SaveAndLoadKeysAndButtonsWaitTwoSecondsAndSavingIsRefusedWhileTheMainCharacterIsDead()
        {
            Game game = Build(Database());
            // Spam protection also covers the first two seconds after start.
            Key(KeyCode.F5);
            Assert.False(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            Assert.Contains("Spam Protection. Wait 2 seconds to save/load.", World.Logs);

            World.Run(2f);
            Key(KeyCode.F5);
            Assert.True(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            game["amy"].AddMark("Kind");
            // This comes within two seconds of the save, so it is refused and Kind stays.
            Key(KeyCode.F9);
            Assert.True(game["amy"].Marked("Kind"));
            World.Run(2f);
            Key(KeyCode.F9);
            Assert.False(game["amy"].Marked("Kind"));

            World.Run(2f);
            // The main character's Death variable blocks F5 saving.
            game["bob"].SetVariable("Death", true);
            // Deleting the file first means its absence proves the refusal.
            System.IO.File.Delete(TRIOSaveSystem.FullPath);
            Key(KeyCode.F5);
            Assert.False(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            // Child 1 of the chat content holds the first message.
            Assert.Equal("Can't save because Main Character is death.", game.Ui.chatMenu.content.GetChild(1).GetComponent<TMP_Text>().text);

            Key(KeyCode.Escape);
            Pointer.Click("Save");
            Engine.Frame(World.Step);
            Assert.True(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            Assert.Equal(MenuState.Closed, game.Ui.menuState);
            game["amy"].AddMark("Kind");
            Key(KeyCode.Escape);
            Pointer.Click("Load");
            Engine.Frame(World.Step);
            Assert.False(game["amy"].Marked("Kind"));
            // Loading from the menu closes it and restores the time scale.
            Assert.Equal(1f, Time.timeScale);
            Assert.DoesNotContain(World.Logs, l => l.Contains("couldn't be started"));
        }

        [Fact]
        public void TheChatLogLinksNamesKeepsItsLastMessagesFadesOutAndExpandsWhileTheKeyIsHeld()
        {
            Game game = Build(Database(), ui => ui.maxLogCount = 2);
            ChatBox chat = game.Ui.chatMenu;
            var group = chat.GetComponent<CanvasGroup>();
            // The chat stays hidden until the first message.
            Assert.Equal(0f, group.alpha);

            foreach (string line in new[] { "one", "two", "three", "Bob met Amy" }) TRIOUI.Log(line);
            Engine.Frame(World.Step);
            Assert.Equal(1f, group.alpha);
            // With maxLogCount 2, four logs leave three lines. Children 1 to 3 hold them.
            Assert.Equal(new[] { "two", "three", "Bob met Amy" }, game.Texts(chat.gameObject));
            // Known names get colored links keyed by the lower-case id.
            Assert.Equal("<color=#FFC690><link=bob>Bob</link></color> met <color=#FFC690><link=amy>Amy</link></color>",
                chat.content.GetChild(3).GetComponent<TMP_Text>().text);

            // Five idle seconds fade the chat out and hide its lines.
            World.Run(5f);
            Assert.Equal(0f, group.alpha);
            Assert.Empty(game.Texts(chat.gameObject));
            // 3.7 s into the hidden period, a new log shows the chat again at full alpha.
            World.Run(3.7f);
            TRIOUI.Log("four");
            Engine.Frame(World.Step);
            Assert.Equal(1f, group.alpha);
            World.Run(5f);
            Assert.Equal(0f, group.alpha);

            // Holding C shows the chat and grows its height from 400 to 1100.
            Engine.HoldKey(KeyCode.C);
            Engine.Frame(World.Step);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(new Vector2(800, 1100), ((RectTransform)chat.transform).sizeDelta);
            // While C is held, nothing fades and the three kept lines stay.
            World.Run(6f);
            Assert.Equal(3, game.Texts(chat.gameObject).Count);
            Engine.ReleaseKey(KeyCode.C);
            Engine.Frame(World.Step);
            Assert.Equal(new Vector2(800, 400), ((RectTransform)chat.transform).sizeDelta);
            // After release, the chat shrinks back and fades within 4.8 s.
            World.Run(4.8f);
            Assert.Equal(0f, group.alpha);
        }

        [Fact]
        public void ClickingANameInTheChatSelectsThatCharacter()
        {
            Game game = Build(Database());
            TRIOUI.Log("Bob met Amy");
            TRIOUI.Log("A <link=ghost>ghost</link> passed");
            Engine.Frame(World.Step);

            // A link to an unknown id does nothing.
            Pointer.Click("ghost");
            // A right click on a name is ignored.
            Pointer.Click("Amy", PointerEventData.InputButton.Right);
            Assert.Equal(MenuState.Closed, game.Ui.menuState);
            Pointer.Click("Amy");
            Assert.Equal("AMY", game.Ui.characterNameField.text);
            Assert.Equal(MenuState.Events, game.Ui.menuState);
        }

        [Fact]
        public void ACustomButtonSwapsItsSpriteOnHoverAndClicksOnceWithADelayedEcho()
        {
            Game game = Build(Database());
            var seen = new List<string>();
            Sprite normal = Sprite.Create(new Texture2D(10, 10), new Rect(0, 0, 10, 10), Vector2.zero);
            Sprite hover = Sprite.Create(new Texture2D(20, 20), new Rect(0, 0, 20, 20), Vector2.zero);
            CustomButton button = null, silent = null;
            AudioSource click = null;
            Engine.Build(() =>
            {
                // The third argument runs after clickDelay, which is why "later" comes last.
                button = Menu.Button("Press", null, () => seen.Add("later"));
                button.onClick.AddListener(() => seen.Add("click"));
                button.GetComponent<Image>().sprite = normal;
                click = button.gameObject.AddComponent<AudioSource>();
                click.clip = DemoScene.Tone("click", 1f, 440f);
                // This sprite is applied on pointer enter.
                Engine.SetField(button, "enterSprite", hover);
                Engine.SetField(button, "oneClick", true);
                button.clickDelay = 0.5f;
                button.onHover.AddListener(() => seen.Add("hover"));
                button.onExit.AddListener(() => seen.Add("exit"));
                silent = Menu.Button("Quiet", null, () => seen.Add("quiet"));
                Engine.SetField(silent, "oneClick", true);
            });
            var data = new PointerEventData(null);

            ExecuteEvents.ExecuteHierarchy(button.gameObject, data, ExecuteEvents.pointerEnterHandler);
            Assert.Same(hover, button.GetComponent<Image>().sprite);
            // Hovering resizes the button to the sprite's 20×20 size.
            Assert.Equal(new Vector2(20, 20), ((RectTransform)button.transform).sizeDelta);
            ExecuteEvents.ExecuteHierarchy(button.gameObject, data, ExecuteEvents.pointerExitHandler);
            Assert.Same(normal, button.GetComponent<Image>().sprite);

            Pointer.Click("Press");
            Assert.True(click.isPlaying);
            // With oneClick, a second click still hovers and exits but raises no click.
            Pointer.Click("Press");
            Pointer.Click("Quiet");
            Pointer.Click("Quiet");
            World.Run(0.6f);
            // "quiet" runs at once because that button keeps no delay, and its second click is
            // dropped. "later" arrives 0.5 s after the click.
            Assert.Equal(new[] { "hover", "exit", "hover", "click", "exit", "hover", "exit", "quiet", "later" }, seen);
        }
    }
}

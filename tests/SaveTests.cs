/*
 * Tests saving and loading marks, variables and states through TRIOSaveSystem. Database builds the
 * shared database and Saved stages a hero and a friend, runs one second and writes the save. Each
 * test then either reads the JSON file back, reloads all characters or one of them, removes
 * entries, or builds a new scene. The load-on-start test calls Database(true), which goes through
 * World.Restart rather than World.Reset, and it expects the file written by Saved to still be
 * there afterwards. The last test drives ListenersDemo with key presses and checks its log lines.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Sollaren.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// keepSave chooses World.Restart over World.Reset. Only the load-on-start test passes
        /// true, because it needs a scene built after Saved() has written its file.
        /// </summary>
        static TRIODatabase Database(bool keepSave = false)
        {
            IState[] states = { new IState("Sad", State.State), new IState("Happy", State.State) };
            TRIODatabase database = keepSave ? World.Restart(states) : World.Reset(states);
            // Fear is stackable with influence 2, so the hero's two AddMark calls give influence
            // 4. With duration 10 and one second of World.Run before the save, the stored
            // remaining time is expected to be about 9.
            database.Marks.Add(World.NewMark("Fear", influence: 2, influenceType: InfluenceType.Stackable, duration: 10,
                console: new Console("Default()", Console.CommandCondition.InfluenceChanged)));
            database.Marks.Add(World.NewMark("Kind", IClass.Trait));
            // Calm suppresses Doubt, which is why the reloaded Doubt is expected to come back
            // suppressed.
            database.Marks.Add(World.NewMark("Calm", influence: 5, suppresses: new[] { "Doubt" }));
            database.Marks.Add(World.NewMark("Doubt"));
            database.Marks.Add(World.NewMark("Joy"));
            database.Marks.Add(World.NewMark("Shock", triggerState: "Happy"));
            // Gold defaults to 5 and the hero overrides it to 9. Title is never overridden, and
            // the save is expected to hold only Gold (Assert.Single on the hero's variables).
            database.Variables.Add(new Variable("Gold") { Type = VariableType.Int, IntValue = 5 });
            database.Variables.Add(new Variable("Title") { Type = VariableType.String, StringValue = "Sir" });
            return database;
        }

        /// <summary>
        /// hero: Fear at 4, Kind, Calm suppressing Doubt, Gold 9, state Sad; friend: Happy for 5 s.
        /// </summary>
        static TCharacter[] Saved()
        {
            TCharacter[] characters = World.Scene(Database(), "hero", "friend");
            TCharacter hero = characters[0];
            hero.AddMark("Fear");
            hero.AddMark("Fear");
            hero.AddMark("Kind");
            hero.AddMark("Calm");
            hero.AddMark("Doubt");
            hero.SetVariable("Gold", 9);
            hero.ChangeState("Sad");
            characters[1].TemporaryState("Happy", 5);
            // One second of running ages the marks before the save. The friend's stored temporary
            // duration is still expected to read the full 5.
            World.Run(1f);
            TRIOSaveSystem.Save();
            return characters;
        }

        /// <summary>
        /// Parses the save file from disk again on every call, so each call sees the latest write.
        /// </summary>
        static RootParent File() => JsonUtility.FromJson<RootParent>(System.IO.File.ReadAllText(TRIOSaveSystem.FullPath));

        [Fact]
        public void SaveWritesEachCharactersStateMarksOverriddenVariablesAndTemporaryStateOverTheLastFile()
        {
            TCharacter[] characters = Saved();
            var saved = new List<string>();
            // These callbacks are registered only after the first save, so they record the second
            // Save alone: one entry per character in scene order, then the overall save callback
            // last.
            TRIOManager.TSaveSystem_SaveRegister(() => saved.Add("saved"));
            TRIOManager.TSaveSystem_SaveCharacterRegister(c => saved.Add(c.ID));
            TRIOSaveSystem.Save();

            Roots hero = File().characterData[0], friend = File().characterData[1];
            Assert.Equal(new[] { "hero", "friend", "saved" }, saved);
            Assert.Equal("hero", hero.ID);
            Assert.Equal("Sad", hero.State.Name);
            // The hero's Sad came from ChangeState, so it is stored as a non-temporary state. The
            // friend's Happy came from TemporaryState and is stored as temporary.
            Assert.False(hero.temporaryState);
            Assert.Equal(new[] { "Fear", "Kind", "Calm", "Doubt" }, hero.Marks.ConvertAll(m => m.Name));
            Assert.Equal(4, hero.Marks[0].Influence);
            Assert.InRange(hero.Marks[0].RemainingTime, 8.9f, 9.1f);
            Assert.Equal("Default()", hero.Marks[0].Console[0].CMD);
            Assert.Single(hero.Variables);
            Assert.Equal(9, hero.Variables[0].IntOverrideValue);
            Assert.Equal("Happy", friend.State.Name);
            Assert.True(friend.temporaryState);
            Assert.Equal(5f, friend.temporaryDuration);

            // Saving again after removing Fear must replace the hero's entry rather than append to
            // it. The mark count drops from 4 to 3.
            characters[0].RemoveMark("Fear");
            TRIOSaveSystem.Save();
            Assert.Equal(3, File().characterData[0].Marks.Count);
        }

        [Fact]
        public void LoadBringsBackTheSavedMarksVariablesAndStatesWithTheirConsoleAndDefault()
        {
            TCharacter[] characters = Saved();
            TCharacter hero = characters[0], friend = characters[1];
            var events = new List<string>();
            hero.RemoveMarkRegister((m, r) => events.Add($"{m} {r}"));
            hero.LoadMarkRegister(m => events.Add($"loaded {m}"));
            TRIOManager.TSaveSystem_LoadCharacterRegister(c => events.Add($"character {c}"));
            TRIOManager.TSaveSystem_LoadRegister(() => events.Add("load"));
            // These changes made after the save are what Load must undo: Fear removed, Joy and
            // Shock added, Gold set to 1, and the friend's temporary state reset.
            hero.RemoveMark("Fear");
            hero.AddMark("Joy");
            hero.AddMark("Shock");
            hero.SetVariable("Gold", 1);
            friend.ResetTemporaryState();
            World.Run(0.1f);
            // Clears the events raised by the changes above, so only events caused by Load are
            // checked.
            events.Clear();

            TRIOSaveSystem.Load();
            World.Run(0.1f);

            // Load first removes every current mark (Kind, Calm, Doubt, Joy, Shock). Then it
            // raises the per-character callbacks and the overall load callback. Then it raises a
            // loaded event per saved mark, in the order Calm, Fear, Kind, Doubt.
            Assert.Equal(new[] { "Kind", "Calm", "Doubt", "Joy", "Shock" }, events.GetRange(0, 5).ConvertAll(e => e.Replace(" Reload", "")));
            Assert.Equal(new[] { "character hero", "character friend", "load", "loaded Calm", "loaded Fear", "loaded Kind", "loaded Doubt" }, events.GetRange(5, 7));
            Assert.Equal(new[] { "Fear", "Kind", "Calm", "Doubt" }, hero.Marks.ConvertAll(m => m.Name));
            Mark fear = hero.GetMark("Fear");
            Assert.Equal(4, fear.Influence);
            // The restored Fear must be bound to the hero and share the database mark's Console
            // instance (Assert.Same), not a separate copy.
            Assert.Same(hero, fear.Character);
            Assert.Same(TRIODatabase.Instance.GetMark("Fear").Console, fear.Console);
            Assert.True(hero.GetMark("Doubt").Suppressed);
            Assert.Equal(9, hero.GetVariable<int>("Gold"));
            Assert.Equal("Sad", hero.CurrentState.Name);
            Assert.Equal("Happy", friend.CurrentState.Name);

            fear.setPositiveMultiplier(3);
            hero.AddMarkInfluence("Fear", 1);
            Assert.Equal(1f, fear.PositiveMultiplierValue);
            // The friend's temporary Happy was saved with duration 5, so five more seconds let it
            // run out and fall back to Normal.
            World.Run(5f);
            Assert.Equal("Normal", friend.CurrentState.Name);
        }

        [Fact]
        public void LoadingOneCharacterLeavesTheOthersAndAddsToItsMarks()
        {
            TCharacter[] characters = Saved();
            TCharacter hero = characters[0], friend = characters[1];
            hero.RemoveMark("Fear");
            friend.AddMark("Joy");
            friend.ResetTemporaryState();
            var loaded = new List<string>();
            TRIOManager.TSaveSystem_LoadCharacterRegister(c => loaded.Add(c.ID));
            TRIOManager.TSaveSystem_LoadRegister(() => loaded.Add("load"));

            // Loading only the friend raises just the per-character callback, not the overall load
            // one. The hero keeps Fear removed, and the friend keeps the Joy added after the save
            // while regaining Happy.
            TRIOSaveSystem.Load(friend);
            World.Run(0.1f);

            Assert.Equal(new[] { "friend" }, loaded);
            Assert.False(hero.Marked("Fear"));
            Assert.True(friend.Marked("Joy"));
            Assert.Equal("Happy", friend.CurrentState.Name);
            Assert.True(TRIOSaveSystem.SaveExist(hero));
            // A character with no entry in the file reports no save.
            Assert.False(TRIOSaveSystem.SaveExist(World.Character("stranger")));
        }

        [Fact]
        public void RemoveSaveDropsOneEntryOrTheWholeFileAndTellsOnlyWhenSomethingWasRemoved()
        {
            TCharacter[] characters = Saved();
            TCharacter hero = characters[0], friend = characters[1];
            var removed = new List<string>();
            TRIOManager.TSaveSystem_RemovedSaveOfCharacterRegister(c => removed.Add(c.ID));
            TRIOManager.TSaveSystem_RemovedSaveFileRegister(() => removed.Add("file"));
            // Finds TCharacter's non-public instance method that carries the "Remove Save"
            // ContextMenu attribute, so the test can call it the way the editor menu would.
            MethodInfo contextMenu = System.Array.Find(typeof(TCharacter).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic),
                m => m.GetCustomAttribute<ContextMenu>()?.menuItem == "Remove Save");

            TRIOSaveSystem.RemoveSave(hero);
            // The second removal of the same character finds nothing, and the removed list gets
            // "hero" only once.
            TRIOSaveSystem.RemoveSave(hero);
            Assert.False(TRIOSaveSystem.SaveExist(hero));
            Assert.True(TRIOSaveSystem.SaveExist(friend));
            contextMenu.Invoke(friend, null);
            Assert.False(TRIOSaveSystem.SaveExist(friend));
            // Removing every character entry still leaves the file on disk. Only the argument-free
            // RemoveSave deletes it, and its second call raises no callback.
            Assert.True(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            TRIOSaveSystem.RemoveSave();
            TRIOSaveSystem.RemoveSave();

            Assert.False(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            Assert.Equal(new[] { "hero", "friend", "file" }, removed);
        }

        [Fact]
        public void ACharacterWithLoadOnStartAndASavedEntryLoadsItInsteadOfItsDefaults()
        {
            Saved();
            // Rebuilds the database with a restart so the file from Saved() is kept for the new
            // scene.
            TRIODatabase database = Database(true);
            TCharacter hero = null, fresh = null, stay = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                // All three characters get Joy as a default mark. Hero has a saved entry and loads
                // it instead. Fresh has no entry and keeps Joy. Stay uses the saved ID "friend"
                // but has LoadOnStart switched off.
                hero = World.Character("hero", database.GetMark("Joy"));
                fresh = World.Character("fresh", database.GetMark("Joy"));
                stay = World.Character("friend", database.GetMark("Joy"));
                // Set inside the Build callback, before any World.Run, so stay keeps its defaults
                // (Joy and Normal) instead of the saved Happy.
                Engine.SetField(stay, "LoadOnStart", false);
            });
            World.Run(0.1f);

            Assert.Equal(new[] { "Fear", "Kind", "Calm", "Doubt" }, hero.Marks.ConvertAll(m => m.Name));
            Assert.Equal("Sad", hero.CurrentState.Name);
            Assert.Equal(new[] { "Joy" }, fresh.Marks.ConvertAll(m => m.Name));
            Assert.Equal(new[] { "Joy" }, stay.Marks.ConvertAll(m => m.Name));
            Assert.Equal("Normal", stay.CurrentState.Name);
        }
        [Fact]
        public void ListenersDemoSavesLoadsAndRemovesOnKeysShowsTheHatAtCommandFiveAndAnswersTheMessageChain()
        {
            // Command is the only extra state. Good Commander pushes Command with influence 5, and
            // Promotion carries a console command run on Achieved.
            TRIODatabase database = World.Reset(new IState("Command", State.State));
            database.Marks.Add(World.NewMark("Good Commander", influence: 5, positive: new[] { "Command" }));
            database.Marks.Add(World.NewMark("Promotion", console: new Console("TRIOMessage(\"Message from TRIO Console\")", Console.CommandCondition.Achieved)));
            database.Variables.Add(new Variable("Name") { Type = VariableType.String });
            database.Variables.Add(new Variable("GeneralHat") { Type = VariableType.Object });
            TCharacter hero = null;
            GameObject hat = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                hero = World.Character("hero");
                hat = new GameObject("Hat");
                hat.transform.SetParent(hero.transform, false);
                hat.SetActive(false);
                // The hero overrides Name with "Hero" and GeneralHat with the hidden hat object.
                // The test then expects the demo to log the name and toggle the hat.
                hero.Variables.Add(new Variable("Name") { Type = VariableType.String, StringOverrideValue = "Hero" });
                hero.Variables.Add(new Variable("GeneralHat") { Type = VariableType.Object, ObjectOverrideValue = hat });
                new GameObject("Demo").AddComponent<ListenersDemo>();
            });
            Engine.Frame(World.Step);
            // After one frame, the demo's message chain is expected to have logged the test
            // message together with its sender.
            Assert.Contains("message: testMessage - sender: Demo (ListenersDemo)", World.Logs);

            // Adding Promotion is expected to end with it suppressed by "testSuppressor", Good
            // Commander added, "Hero" logged and the hat shown. Removing Good Commander hides the
            // hat again.
            hero.AddMark("Promotion");
            World.Run(0.1f);
            Assert.True(hero.GetMark("Promotion").Suppressed);
            Assert.Equal("testSuppressor", hero.GetMark("Promotion").Suppressor);
            Assert.True(hero.Marked("Good Commander"));
            Assert.Contains("Hero", World.Logs);
            Assert.True(hat.activeSelf);
            hero.RemoveMark("Good Commander");
            World.Run(0.1f);
            Assert.False(hat.activeSelf);

            // S, D and L are each pressed and followed by one frame: S writes the save file, D
            // deletes it, and L logs the load message.
            Engine.PressKey(KeyCode.S);
            Engine.Frame(World.Step);
            Assert.True(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            Engine.PressKey(KeyCode.D);
            Engine.Frame(World.Step);
            Assert.False(System.IO.File.Exists(TRIOSaveSystem.FullPath));
            Engine.PressKey(KeyCode.L);
            Engine.Frame(World.Step);
            // Keeps the log lines that end in "!" and do not start with "»", which leaves the
            // three status messages in key order.
            Assert.Equal(new[] { "Game is saved!", "Save data is removed!", "Last save is loaded!" },
                World.Logs.FindAll(l => l.EndsWith("!") && !l.StartsWith("»")));
        }
    }
}

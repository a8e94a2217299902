/*
 * Assembles the demo scene in code. Build first creates the database, then hands it to a new
 * TRIOManager, then makes Aria and five cube characters. Their default marks are looked up in that
 * same database, so every mark name passed to Character or Cube must already be added by Database.
 * After the characters come Aria's eyes, a listener on Borin, two trigger zones, the demo
 * behaviours and last the menu from Menu.Build, whose main menu gets one more button. Fields
 * without a public setter are written through Engine.SetField by name, so those calls depend on
 * the field names exactly as spelled here.
 */
using System;
using System.Collections.Generic;
using Sollaren.Behaviour;
using UnityEngine;
using UnityEngine.Events;

namespace Sollaren.Example
{
    /// <summary>
    /// The demo scene, built in code as a scene file would be: the database asset, the manager and
    /// the characters, with their serialized fields set before they wake.
    /// </summary>
    public static class DemoScene
    {
        public static void Build()
        {
            // The database has to exist before any character, because Character resolves each
            // default mark through database.GetMark.
            TRIODatabase database = Database();

            // The manager gets the database before Speech fills its lines, and both happen before
            // any character is created.
            var manager = new GameObject("TRIO Manager").AddComponent<TRIOManager>();
            manager.database = database;
            Speech(manager);

            // Aria is the only character built with isPlayer true, so only her IsPlayer override
            // is 1. Her defaults include Promotion and Chatty, whose Achieved scripts are set up
            // in Database.
            TCharacter aria = Character("player", "Aria", true, database, "Kind", "Brave", "Insulted", "Promotion", "Chatty");
            aria.gameObject.AddComponent<TTalk>();
            // Each mouth is tied to a state by name, and both names are states added in Database.
            // The Normal mouth may speak and the Sad mouth may not.
            Mouth(aria, "Normal", true);
            Mouth(aria, "Sad", false);
            // The hat starts inactive under Aria. Aria's own GeneralHat variable holds it as an
            // object override, while the database's GeneralHat only declares the Object type with
            // no value.
            var hat = new GameObject("General Hat");
            hat.transform.SetParent(aria.transform, false);
            hat.AddComponent<MeshRenderer>();
            hat.SetActive(false);
            aria.Variables.Add(new Variable("GeneralHat") { Type = VariableType.Object, ObjectOverrideValue = hat });
            // Only Borin's reference is kept, because Aria's eyes track him and the listener
            // reports on him. The x offsets -40, 40, -120, 120 and 0 put the five cubes at
            // distinct points along the x axis.
            TCharacter borin = Cube("npc1", "Borin", database, -40, "Born Red", "Brave", "Anger", "Calm");
            // Cato starts with both Cursed and Blessed, and Database makes Cursed block Blessed.
            Cube("npc2", "Cato", database, 40, "Born Blue", "Cursed", "Blessed");
            Cube("npc3", "Dara", database, -120, "Born Yellow");
            Cube("npc4", "Eli", database, 120, "Born Pink");
            Cube("npc5", "Fen", database, 0, "Born Green");
            Eyes(aria, borin.transform);
            Listener(borin);
            // Each zone is 120 wide on x and z, so the Market spans -140 to -20 and the Harbor
            // spans 20 to 140 on both axes, and the two never overlap.
            Zone("Market", new Vector3(-80, 0, -80));
            Zone("Harbor", new Vector3(80, 0, 80));

            new GameObject("Listeners Demo").AddComponent<ListenersDemo>();
            // The jail starts inactive with a grey material and is handed to RandomEvents as its
            // jailSpriteObject.
            var jail = new GameObject("Jail");
            jail.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Bars", color = new Color(0.3f, 0.3f, 0.3f) };
            jail.SetActive(false);
            new GameObject("Random Events").AddComponent<RandomEvents>().jailSpriteObject = jail;
            // The menu needs an existing main character, so it is built after Aria.
            TRIOUI ui = Menu.Build(aria);
            // The button closes the UI first and then asks TRIOManager.Instance for scene 0.
            // Program registers Build at that same index.
            Menu.Button("Reload Scene", ui.mainMenu.transform, () => { ui.Close(); TRIOManager.Instance.LoadScene(0); });
        }

        /// <summary>
        /// A cube character that walks about: its colour comes from its "Born ..." mark.
        /// </summary>
        static TCharacter Cube(string id, string name, TRIODatabase database, float x, params string[] defaultMarks)
        {
            // Cubes are never the player. Their marks array is forwarded unchanged to Character.
            TCharacter cube = Character(id, name, false, database, defaultMarks);
            cube.transform.position = new Vector3(x, 0, 0);
            cube.gameObject.AddComponent<MeshRenderer>();
            cube.gameObject.AddComponent<BoxCollider>();
            // The renderer, collider and NavMeshAgent (speed 20) are added before
            // CharacterNavigate and CubeCharacter, which sit beside them on the same object.
            cube.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>().speed = 20f;
            cube.gameObject.AddComponent<Demo.CharacterNavigate>();
            cube.gameObject.AddComponent<Demo.CubeCharacter>();
            return cube;
        }

        /// <summary>
        /// A named trigger area: characters inside it are last seen there.
        /// </summary>
        static void Zone(string name, Vector3 center)
        {
            var zone = new GameObject(name);
            zone.transform.position = center;
            var area = zone.AddComponent<BoxCollider>();
            // As a trigger, the box reports overlaps without physically blocking the cubes that
            // walk through it.
            area.isTrigger = true;
            // A size of 120 by 10 by 120 around the centre gives a half-width of 60 on x and z.
            area.size = new Vector3(120, 10, 120);
            zone.AddComponent<Demo.Zone>();
        }

        /// <summary>
        /// Each call creates a fresh in-memory TRIODatabase, so every Build gets its own instance
        /// rather than a shared asset.
        /// </summary>
        public static TRIODatabase Database()
        {
            TRIODatabase database = ScriptableObject.CreateInstance<TRIODatabase>();
            database.DebugMode = true;
            // This relies on CreateInstance leaving at least one entry in States. If the list were
            // empty, index 0 would throw.
            database.States[0].Description = "Nothing special.";
            // Happy through Command are created with kind State.State, while Courage uses
            // State.Trait and is the positive state Brave grants.
            database.States.Add(new IState("Happy", State.State) { Description = "All smiles." });
            database.States.Add(new IState("Sad", State.State) { Description = "Down today." });
            database.States.Add(new IState("Angry", State.State) { Description = "Short fuse." });
            database.States.Add(new IState("Furious", State.State) { Description = "Sees red." });
            database.States.Add(new IState("Command", State.State) { Description = "Others follow." });
            database.States.Add(new IState("Courage", State.Trait) { Description = string.Empty });

            // Positive, negative, suppresses and blocks take names given in this method. For
            // example, Happy and Sad are states, while Anger and Blessed are marks.
            database.Marks.Add(NewMark("Kind", IClass.Trait, "Warm to everyone.", positive: new[] { "Happy" }));
            database.Marks.Add(NewMark("Brave", IClass.Trait, "Faces what comes.", positive: new[] { "Courage" }));
            // Insulted has influence 3 and a duration of 8. It names Sad as its trigger state with
            // threshold 3, so NewMark turns the trigger flag on. Its script runs under
            // CommandCondition.Removed and tests Reason.
            database.Marks.Add(NewMark("Insulted", IClass.Event, "Someone was rude.", influence: 3, duration: 8, positive: new[] { "Sad" },
                triggerState: "Sad", threshold: 3,
                console: new Console("if(Reason == \"Forgotten\")\nLog(\"[string:var=Name] has let the insult go.\")\n}", Console.CommandCondition.Removed)));
            // Anger is Stackable, with influence 2 and increaseTimer 2. Its trigger state Furious
            // uses threshold 6, and its Trigger-condition script logs the influence.
            database.Marks.Add(NewMark("Anger", IClass.Event, "Grows by the second.", influence: 2, influenceType: InfluenceType.Stackable,
                increaseTimer: 2, positive: new[] { "Angry" }, triggerState: "Furious", threshold: 6,
                console: new Console("Log(\"[string:var=Name] loses their temper at [influence]!\")", Console.CommandCondition.Trigger)));
            // Calm names Anger in its suppresses list, with influence 5 and a duration of 5.
            database.Marks.Add(NewMark("Calm", IClass.Event, "Keeps anger down for a while.", influence: 5, duration: 5, suppresses: new[] { "Anger" }));
            // Promotion has no states of its own. It only carries an Achieved script.
            database.Marks.Add(NewMark("Promotion", IClass.Event, "Called to lead.",
                console: new Console("TRIOMessage(\"Message from TRIO Console\")", Console.CommandCondition.Achieved)));
            database.Marks.Add(NewMark("Good Commander", IClass.Trait, "Leads well.", influence: 5, positive: new[] { "Command" }));
            database.Marks.Add(NewMark("Chatty", IClass.Trait, "Talks at every chance.",
                console: new Console("StartSequence(\"story\")", Console.CommandCondition.Achieved)));
            // Jailed has two scripts, one for Achieved and one for Removed. Both test the IsPlayer
            // variable that Character sets for each character, so only the player's copy sends the
            // messages.
            database.Marks.Add(NewMark("Jailed", IClass.Event, "Locked up for a while.", duration: 10, negative: new[] { "Happy" },
                console: new[]
                {
                    new Console("Chat(\"[string:var=Name] is thrown in jail.\")\nif([bool:var=IsPlayer] == true)\nTRIOMessage(\"JailedPlayer\")\n}", Console.CommandCondition.Achieved),
                    new Console("if([bool:var=IsPlayer] == true)\nTRIOMessage(\"ReleasePlayerFromPrison\")\n}", Console.CommandCondition.Removed),
                }));
            // Sick is Stackable from influence 1 up to max 4, with increaseTimer 4. Its
            // InfluenceChanged script adds Died once IsMax holds.
            database.Marks.Add(NewMark("Sick", IClass.Event, "Getting worse.", influence: 1, max: 4, influenceType: InfluenceType.Stackable, increaseTimer: 4,
                negative: new[] { "Happy" }, console: new[]
                {
                    new Console("Chat(\"[string:var=Name] fell sick.\")", Console.CommandCondition.Achieved),
                    new Console("if(IsMax)\nAddMark(\"Died\")\n}", Console.CommandCondition.InfluenceChanged),
                }));
            database.Marks.Add(NewMark("Married", IClass.Trait, "Shares a home.", influence: 2, positive: new[] { "Happy" }));
            // Died's Achieved script sets the Death variable and sends a message only when Married
            // is also marked.
            database.Marks.Add(NewMark("Died", IClass.Trait, "Gone.", console: new Console(
                "SetVariable(bool,[Death], true)\nChat(\"[string:var=Name] has died.\")\nif(Marked(\"Married\"))\nTRIOMessage(\"DeadSpouse\")\n}",
                Console.CommandCondition.Achieved)));
            database.Marks.Add(NewMark("Born Red", IClass.Trait, "Born under a red sky."));
            database.Marks.Add(NewMark("Born Blue", IClass.Trait, "Born by the sea."));
            database.Marks.Add(NewMark("Born Yellow", IClass.Trait, "Born at noon."));
            database.Marks.Add(NewMark("Born Pink", IClass.Trait, "Born at dawn."));
            database.Marks.Add(NewMark("Born Green", IClass.Trait, "Born in the woods."));
            database.Marks.Add(NewMark("Last Seen At", IClass.Event, "Nowhere yet."));
            // Cursed lists Blessed under blocks, and Cato starts with both.
            database.Marks.Add(NewMark("Cursed", IClass.Trait, "No blessing takes.", blocks: new[] { "Blessed" }));
            database.Marks.Add(NewMark("Blessed", IClass.Trait, "Luck follows.", positive: new[] { "Happy" }));

            // These are database-wide defaults: Name is Nobody, Gold is 10 and Speed is 1.5.
            // Character overrides only Name and IsPlayer per character. Menu's Stats text reads
            // Name, Gold and Speed.
            database.Variables.Add(new Variable("Name") { Type = VariableType.String, StringValue = "Nobody" });
            database.Variables.Add(new Variable("IsPlayer") { Type = VariableType.Bool });
            database.Variables.Add(new Variable("Death") { Type = VariableType.Bool });
            database.Variables.Add(new Variable("GeneralHat") { Type = VariableType.Object });
            database.Variables.Add(new Variable("Gold") { Type = VariableType.Int, IntValue = 10 });
            database.Variables.Add(new Variable("Speed") { Type = VariableType.Float, FloatValue = 1.5f });
            return database;
        }

        static TCharacter Character(string id, string name, bool isPlayer, TRIODatabase database, params string[] defaultMarks)
        {
            var go = new GameObject(name);
            var character = go.AddComponent<TCharacter>();
            // The id has no public setter here, so it is written straight into the private _id
            // field.
            Engine.SetField(character, "_id", id);
            foreach (string mark in defaultMarks)
            {
                // Marks are added in the order given, and each name goes through GetMark on the
                // database built above.
                character.DefaultMarks.Add(database.GetMark(mark));
            }
            var nameVariable = new Variable("Name") { Type = VariableType.String, StringOverrideValue = name };
            // The boolean is stored as an int override: true becomes 1, and false becomes 0.
            var playerVariable = new Variable("IsPlayer") { Type = VariableType.Bool, BoolIntOverrideValue = isPlayer ? 1 : 0 };
            character.Variables.Add(nameVariable);
            character.Variables.Add(playerVariable);
            return character;
        }

        /// <summary>
        /// The manager's lines, one spoken with a tone clip, and a sequence of them.
        /// </summary>
        static void Speech(TRIOManager manager)
        {
            manager.Lines.Add(new Line("hello") { Content = "Hello, I am Aria." });
            manager.Lines.Add(new Line("greet_morning") { Content = "Lovely morning." });
            manager.Lines.Add(new Line("greet_evening") { Content = "Quiet evening." });
            // Only the hum line has audio: one second of a 220 Hz tone from Tone.
            manager.Lines.Add(new Line("hum") { Content = "Hmm hmm.", AudioClip = Tone("hum", 1f, 220f) });
            // The sequence is named story, the same name the Chatty mark's script passes to
            // StartSequence. Its entries mix line ids with braced tokens, which are kept exactly
            // as given.
            var story = new Sequence("story");
            story.Lines.AddRange(new[] { "hello", "{==1}", "{$$greet}", "{!!1}", "hum" });
            manager.Sequences.Add(story);
        }

        /// <summary>
        /// A mouth for one state: a TLips with an Animator and a blank placeholder controller.
        /// </summary>
        static void Mouth(TCharacter character, string state, bool canSpeak)
        {
            var mouth = new GameObject("Mouth " + state);
            mouth.transform.SetParent(character.transform, false);
            var lips = mouth.AddComponent<TLips>();
            lips.activeState = state;
            lips.canSpeak = canSpeak;
            // No Animator is added in this method, so this line relies on one being present once
            // TLips is on the object.
            mouth.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Mouth (placeholder)" };
        }

        /// <summary>
        /// Two UI eyes with pupils that blink with sprites and follow the target; in the Sad state
        /// they look down and blink slowly.
        /// </summary>
        static void Eyes(TCharacter character, Transform target)
        {
            // Eye sprites are 32 pixels square and pupil sprites are 8. One sprite of each kind is
            // shared by both eyes.
            Sprite open = Placeholder("eye open", 32), closed = Placeholder("eye closed", 32), pupil = Placeholder("pupil", 8);
            var objects = new EyeObjects[2];
            for (int i = 0; i < 2; i++)
            {
                // The RectTransform is requested at creation so the eye is a UI element, with its
                // pupil as a child.
                var eye = new GameObject(i == 0 ? "Left Eye" : "Right Eye", typeof(RectTransform));
                eye.transform.SetParent(character.transform, false);
                // The loop puts the left eye at x -20 and the right eye at x 20 relative to the
                // character.
                eye.transform.localPosition = new Vector3(i == 0 ? -20 : 20, 0, 0);
                eye.AddComponent<UnityEngine.UI.Image>().sprite = open;
                var iris = new GameObject("Pupil", typeof(RectTransform));
                iris.transform.SetParent(eye.transform, false);
                iris.AddComponent<UnityEngine.UI.Image>().sprite = pupil;
                objects[i] = new EyeObjects { EyeObject = eye.transform, PupilObject = iris.transform };
            }
            var eyes = character.gameObject.AddComponent<TEye>();
            // The TEye settings are written into private fields by name: tracking on toward
            // target, radius 8, sprite blinking every 3 seconds for 0.2.
            Engine.SetField(eyes, "pEyeObjs", objects);
            Engine.SetField(eyes, "pTrack", true);
            Engine.SetField(eyes, "rTarget", target);
            Engine.SetField(eyes, "eyeRadius", 8f);
            Engine.SetField(eyes, "blinkBehaviour", BlinkBehaviour.Sprite);
            Engine.SetField(eyes, "pBlink", true);
            Engine.SetField(eyes, "blinkTimer", 3f);
            Engine.SetField(eyes, "blinkDuration", 0.2f);
            eyes.closedEyeImg = closed;
            // A single EyeHarmony is keyed to the Sad state and reuses the closed sprite. Its
            // other arguments are passed in the order this constructor takes them.
            eyes.eyeHarmony = new[] { new EyeHarmony("Sad", false, 8f, true, closed, 0.6f, 1.5f) };
        }

        /// <summary>
        /// A blank placeholder sprite: missing art.
        /// </summary>
        static Sprite Placeholder(string name, int size)
        {
            // The rect covers the whole square texture. Vector2.zero puts the pivot at the
            // bottom-left corner.
            Sprite sprite = Sprite.Create(new Texture2D(size, size), new Rect(0, 0, size, size), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// A blank placeholder voice: a plain tone that still has a level to follow.
        /// </summary>
        public static AudioClip Tone(string name, float seconds, float frequency)
        {
            // At 48000 samples per second, one second gives 48000 samples. The int cast truncates,
            // so 0.01001 seconds gives 480 rather than 480.48.
            int samples = (int)(seconds * 48000);
            AudioClip clip = AudioClip.Create(name, samples, 1, 48000, false);
            var data = new float[samples];
            // Each sample is a sine at half amplitude, with sample i at time i / 48000. At 220 Hz
            // one period is about 218 samples.
            for (int i = 0; i < samples; i++) data[i] = 0.5f * (float)Math.Sin(2 * Math.PI * frequency * i / 48000);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>
        /// A TListener on the character whose UnityEvents write to the console.
        /// </summary>
        static void Listener(TCharacter character)
        {
            // The listener lives on its own object and is linked to the character only through its
            // private character field.
            var listener = new GameObject(character.name + " Listener").AddComponent<TListener>();
            Engine.SetField(listener, "character", character);
            // Six listener kinds are enabled, each matching one of the events set below.
            listener.listener.AddRange(new[]
            {
                TListener.Listener.AchievedMark, TListener.Listener.RemoveMark, TListener.Listener.SuppressedMark,
                TListener.Listener.ReleasedMark, TListener.Listener.StateChanged, TListener.Listener.TriggerState,
            });
            // Every log line starts with this prefix, so this listener's output can be told apart.
            string who = $"[{character.name}'s listener]";
            Engine.SetField(listener, "OnAchievedMark", Event<Mark>(m => Debug.Log($"{who} gained {m}")));
            Engine.SetField(listener, "OnSuppressedMark", Event<Mark>(m => Debug.Log($"{who} {m} is suppressed")));
            Engine.SetField(listener, "OnReleasedMark", Event<Mark>(m => Debug.Log($"{who} {m} is released")));
            // Events with two arguments are built inline, because Event<T> only wraps
            // single-argument events.
            var removed = new UnityEvent<Mark, Reason>();
            removed.AddListener((m, r) => Debug.Log($"{who} lost {m} ({r})"));
            Engine.SetField(listener, "OnRemoveMark", removed);
            var changed = new UnityEvent<string, string>();
            changed.AddListener((o, n) => Debug.Log($"{who} state {o} -> {n}"));
            Engine.SetField(listener, "OnStateChanged", changed);
            var triggered = new UnityEvent<IState, Mark>();
            triggered.AddListener((s, m) => Debug.Log($"{who} {m} forces {s}"));
            Engine.SetField(listener, "OnTriggerState", triggered);
        }

        /// <summary>
        /// Wraps one action in a new UnityEvent&lt;T&gt; with that action as its only listener.
        /// </summary>
        static UnityEvent<T> Event<T>(UnityAction<T> action)
        {
            var e = new UnityEvent<T>();
            e.AddListener(action);
            return e;
        }

        /// <summary>
        /// A database mark: influence and multipliers of 1 unless given, no timers unless given.
        /// </summary>
        static Mark NewMark(string name, IClass type, string description, int influence = 1, int max = 10,
            InfluenceType influenceType = InfluenceType.Fixed, float duration = -1, float increaseTimer = -1,
            string[] positive = null, string[] negative = null, string[] suppresses = null, string[] blocks = null,
            string triggerState = null, int threshold = 1, params Console[] console)
        {
            // Each string array becomes a list, with null becoming an empty list. The trigger flag
            // is triggerState != null, so Anger (Furious) gets true and Calm gets false. With no
            // console argument, params gives an empty list. The -1 after increaseTimer and both 1f
            // values are the same for every mark built here.
            return new Mark(null, name, description, type, influence, duration, increaseTimer, -1, triggerState != null,
                triggerState, threshold, max, influenceType, new List<string>(positive ?? new string[0]),
                new List<string>(negative ?? new string[0]), new List<string>(suppresses ?? new string[0]),
                new List<string>(blocks ?? new string[0]), 1f, 1f, new List<Console>(console));
        }
    }
}

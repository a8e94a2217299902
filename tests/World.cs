using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sollaren.Tests
{
    /// <summary>
    /// Builds small scenes on the engine stand-in: each test starts from an empty scene.
    /// </summary>
    public static class World
    {
        public const float Step = 0.02f;

        /// <summary>
        /// What Debug printed since the reset, rich-text tags removed; RawLogs keeps them.
        /// </summary>
        public static readonly List<string> Logs = new List<string>();
        public static readonly List<string> RawLogs = new List<string>();

        static World()
        {
            Application.logMessageReceived += (text, stack, type) =>
            {
                RawLogs.Add(text);
                Logs.Add(Debug.StripTags(text));
            };
        }

        /// <summary>
        /// An empty scene, no save file, and a new database with the default state and these.
        /// </summary>
        public static TRIODatabase Reset(params IState[] states)
        {
            if (File.Exists(TRIOSaveSystem.FullPath)) File.Delete(TRIOSaveSystem.FullPath);
            return Restart(states);
        }

        /// <summary>
        /// An empty scene and a new database, keeping the save file.
        /// </summary>
        public static TRIODatabase Restart(params IState[] states)
        {
            Engine.Reset();
            TRIOUtils.Coroutines.Clear();
            Logs.Clear();
            RawLogs.Clear();
            Time.fixedDeltaTime = Step;
            TRIODatabase database = ScriptableObject.CreateInstance<TRIODatabase>();
            database.DebugMode = true;
            database.States.AddRange(states);
            database.States.ForEach(s => s.Description ??= string.Empty);
            return database;
        }

        public static TRIOManager Manager(TRIODatabase database)
        {
            var manager = new GameObject("Manager").AddComponent<TRIOManager>();
            manager.database = database;
            return manager;
        }

        public static TCharacter Character(string id, params Mark[] defaultMarks)
        {
            var character = new GameObject(id).AddComponent<TCharacter>();
            Engine.SetField(character, "_id", id);
            character.DefaultMarks.AddRange(defaultMarks);
            return character;
        }

        public static Mark NewMark(string name, IClass type = IClass.Event, int influence = 1, int max = 10,
            InfluenceType influenceType = InfluenceType.Fixed, float duration = -1, float increaseTimer = -1, float decreaseTimer = -1,
            string[] positive = null, string[] negative = null, string[] suppresses = null, string[] blocks = null,
            string triggerState = null, int threshold = 1, params Console[] console)
        {
            return new Mark(null, name, name + " happened.", type, influence, duration, increaseTimer, decreaseTimer, triggerState != null,
                triggerState, threshold, max, influenceType, new List<string>(positive ?? new string[0]),
                new List<string>(negative ?? new string[0]), new List<string>(suppresses ?? new string[0]),
                new List<string>(blocks ?? new string[0]), 1f, 1f, new List<Console>(console));
        }

        /// <summary>
        /// A manager and characters built as a scene, then the first frame, which gives the
        /// default marks.
        /// </summary>
        public static TCharacter[] Scene(TRIODatabase database, params string[] ids)
        {
            var characters = new TCharacter[ids.Length];
            Engine.Build(() =>
            {
                Manager(database);
                for (int i = 0; i < ids.Length; i++) characters[i] = Character(ids[i]);
            });
            Engine.Frame(Step);
            return characters;
        }

        public static TUnityEvent Listener(string state, UnityAction onIn, UnityAction onOut)
        {
            var enter = new UnityEvent();
            var leave = new UnityEvent();
            if (onIn != null) enter.AddListener(onIn);
            if (onOut != null) leave.AddListener(onOut);
            return new TUnityEvent(state, enter, leave, string.Empty);
        }

        public static void Run(float seconds) => Engine.Run(seconds, Step);
    }
}

using System.Collections.Generic;
using UnityEngine;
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

        public static readonly List<string> Logs = new List<string>();

        static World()
        {
            Application.logMessageReceived += (text, stack, type) => Logs.Add(Debug.StripTags(text));
        }

        public static TRIODatabase Reset(params IState[] states)
        {
            Engine.Reset();
            TRIOUtils.Coroutines.Clear();
            Logs.Clear();
            Time.fixedDeltaTime = Step;
            TRIODatabase database = ScriptableObject.CreateInstance<TRIODatabase>();
            database.DebugMode = true;
            database.States.AddRange(states);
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

        public static void Run(float seconds) => Engine.Run(seconds, Step);
    }
}

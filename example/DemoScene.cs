using System.Collections.Generic;
using UnityEngine;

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
            TRIODatabase database = Database();

            var manager = new GameObject("TRIO Manager").AddComponent<TRIOManager>();
            manager.database = database;

            Character("player", "Aria", true, database, "Kind", "Brave");
            Character("npc1", "Borin", false, database, "Brave");
            Character("npc2", "Cato", false, database, "Kind");
        }

        static TRIODatabase Database()
        {
            TRIODatabase database = ScriptableObject.CreateInstance<TRIODatabase>();
            database.DebugMode = true;
            database.States.Add(new IState("Happy", State.State));
            database.States.Add(new IState("Sad", State.State));
            database.States.Add(new IState("Courage", State.Trait));

            database.Marks.Add(NewMark("Kind", IClass.Trait, "Warm to everyone.", positive: new[] { "Happy" }));
            database.Marks.Add(NewMark("Brave", IClass.Trait, "Faces what comes.", positive: new[] { "Courage" }));

            database.Variables.Add(new Variable("Name") { Type = VariableType.String, StringValue = "Nobody" });
            database.Variables.Add(new Variable("IsPlayer") { Type = VariableType.Bool });
            database.Variables.Add(new Variable("Death") { Type = VariableType.Bool });
            return database;
        }

        static TCharacter Character(string id, string name, bool isPlayer, TRIODatabase database, params string[] defaultMarks)
        {
            var go = new GameObject(name);
            var character = go.AddComponent<TCharacter>();
            Engine.SetField(character, "_id", id);
            foreach (string mark in defaultMarks)
            {
                character.DefaultMarks.Add(database.GetMark(mark));
            }
            var nameVariable = new Variable("Name") { Type = VariableType.String, StringOverrideValue = name };
            var playerVariable = new Variable("IsPlayer") { Type = VariableType.Bool, BoolIntOverrideValue = isPlayer ? 1 : 0 };
            character.Variables.Add(nameVariable);
            character.Variables.Add(playerVariable);
            return character;
        }

        /// <summary>
        /// A database mark: influence and multipliers of 1 unless given, no timers unless given.
        /// </summary>
        static Mark NewMark(string name, IClass type, string description, int influence = 1, int max = 10,
            InfluenceType influenceType = InfluenceType.Fixed, float duration = -1, float increaseTimer = -1,
            string[] positive = null, string[] negative = null, string[] suppresses = null, string[] blocks = null,
            string triggerState = null, int threshold = 1, params Console[] console)
        {
            return new Mark(null, name, description, type, influence, duration, increaseTimer, -1, triggerState != null,
                triggerState, threshold, max, influenceType, new List<string>(positive ?? new string[0]),
                new List<string>(negative ?? new string[0]), new List<string>(suppresses ?? new string[0]),
                new List<string>(blocks ?? new string[0]), 1f, 1f, new List<Console>(console));
        }
    }
}

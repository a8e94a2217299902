using UnityEngine;
using Xunit;

namespace Sollaren.Tests
{
    public class StartTests
    {
        [Fact]
        public void CharacterJoinsTheManagerTakesTheDefaultStateAndItsDefaultMarksAfterTheFirstFrame()
        {
            TRIODatabase database = World.Reset(new IState("Happy", State.State));
            database.Marks.Add(World.NewMark("Kind", IClass.Trait, positive: new[] { "Happy" }));
            TCharacter character = null;
            Engine.Build(() =>
            {
                World.Manager(database);
                character = World.Character("hero", database.GetMark("Kind"));
            });

            Assert.Contains(character, TRIOManager.Instance.Characters);
            Assert.Empty(character.Marks);

            Engine.Frame(World.Step);

            Assert.Equal("Normal", character.CurrentState.Name);
            Assert.True(character.Marked("Kind"));
            Assert.NotSame(database.GetMark("Kind"), character.GetMark("Kind"));
            Assert.Contains(World.Logs, l => l.Contains("State is set to Normal."));
            World.Run(0.1f);
            Assert.Equal(1, character.GetStateInfluence("Happy"));
        }
    }
}

using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Kumquat.Tests
{
    /// <summary>One test for each job of the game, played through Game1.</summary>
    public class GameTests
    {
        [Fact]
        public void StartLoadsSixLevelsAndTheMenuSelectionMoves() => Play.Run(g =>
        {
            g.Restart();
            Assert.Equal(6, g.Levels.Length);
            Assert.All(g.Levels, l => Assert.True(l.TileWorld.Initialized));
            Assert.IsType<TestLevel>(g.Current);
            g.Press(Keys.Down);
            Assert.Equal(1, Play.Get<int>(g.Current, "selected"));
            g.Press(Keys.Up);
            Assert.Equal(0, Play.Get<int>(g.Current, "selected"));
        });

        [Fact]
        public void PlayStartsLevelOneWithItsCutsceneAndQuitEndsTheGame() => Play.Run(g =>
        {
            g.Restart();
            g.Press(Keys.Enter);
            Assert.Equal(1, Game1.currentLevel);
            Assert.True(g.Current.Utils.cutscene.hasStarted);
            Assert.False(g.Current.Utils.cutscene.isDone);

            g.Restart();
            g.Press(Keys.Down);
            g.Press(Keys.Space);
            Assert.Equal(LevelStatus.Quit, g.Current.Running);
            Assert.True(g.TakeExit());
            g.Current.Running = LevelStatus.Continue;
        });
    }
}

/*
 * Plays the shared Play game through its whole-game jobs: the menu, starting and quitting,
 * cutscenes, music, movement, whacking and level exits. Each test runs its body on the game's
 * thread through Play.Run. It first resets with Restart to a fresh menu, or with Start to a given
 * level, then feeds keys with Press, Hold and Until, which advance exactly one 1/60 s Update per
 * step, so timings come out the same on every run. State is read straight from the game, through
 * static Game1 members and through Play.Get reflection on private fields, and since one game
 * serves every test, each test begins by resetting it.
 */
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
            // Restart leaves the menu level at index 0 and six levels loaded, each with its
            // TileWorld already initialized.
            Assert.Equal(6, g.Levels.Length);
            Assert.All(g.Levels, l => Assert.True(l.TileWorld.Initialized));
            Assert.IsType<TestLevel>(g.Current);
            // The menu's private selected index moves from 0 to 1 on Down and back to 0 on Up, one
            // Update per press.
            g.Press(Keys.Down);
            Assert.Equal(1, Play.Get<int>(g.Current, "selected"));
            g.Press(Keys.Up);
            Assert.Equal(0, Play.Get<int>(g.Current, "selected"));
        });

        [Fact]
        public void PlayStartsLevelOneWithItsCutsceneAndQuitEndsTheGame() => Play.Run(g =>
        {
            g.Restart();
            // Enter on menu item 0 makes level 1 current, and its cutscene starts at once without
            // finishing.
            g.Press(Keys.Enter);
            Assert.Equal(1, Game1.currentLevel);
            Assert.True(g.Current.Utils.cutscene.hasStarted);
            Assert.False(g.Current.Utils.cutscene.isDone);

            // Down then Space picks menu item 1, which sets the menu's status to Quit and asks the
            // game to exit.
            g.Restart();
            g.Press(Keys.Down);
            g.Press(Keys.Space);
            Assert.Equal(LevelStatus.Quit, g.Current.Running);
            // TakeExit both reports the exit request and clears it, and the status is set back to
            // Continue so the shared game keeps running for the tests after this one.
            Assert.True(g.TakeExit());
            g.Current.Running = LevelStatus.Continue;
        });

        [Fact]
        public void CutsceneShowsItsImagesAndTypedDialog() => Play.Run(g =>
        {
            g.Restart();
            g.Press(Keys.Enter);
            var cs = g.Current.Utils.cutscene;
            Assert.Equal(0, cs.CurrentScene);
            Assert.Equal("Dave:\n My name is Dave.", g.Current.Utils.getDialog().Text);
            Assert.Equal("Avatars/dave", g.Current.Utils.getDialog().avatarAsset);

            // Until gives up after the stated game seconds and returns false. Once the first line
            // has finished typing, the scene moves on about two seconds later; the 1.9 to 2.2
            // range allows for whole 1/60 s steps.
            Assert.True(g.Until(() => g.Current.Utils.getDialog().isDone, 3));
            var textOut = g.Time;
            Assert.True(g.Until(() => cs.CurrentScene == 1, 3));
            Assert.InRange((g.Time - textOut).TotalSeconds, 1.9, 2.2);

            // Enter during the second scene's typing finishes the line within 0.3 s.
            g.Press(Keys.Enter);
            Assert.True(g.Until(() => g.Current.Utils.getDialog().isDone, 0.3));

            // Space closes it while Enter is still held.
            g.Press(Keys.Space, Keys.Enter);
            // After Space the cutscene counts as done and no dialog is left showing.
            Assert.True(cs.isDone);
            Assert.Null(g.Current.Utils.getDialog());
        });

        [Fact]
        public void LevelSongStartsOnceItsCutsceneIsDone() => Play.Run(g =>
        {
            // The 0.1 s hold lets the cutscene's song start. Assert.Same works because
            // ContentManager hands back its cached instance for an asset it has already loaded.
            g.Start(5);
            g.Hold(0.1);
            Assert.Same(Game1.contentManager.Load<Song>("Music/dreamsequence"), MediaPlayer.Queue.ActiveSong);
            g.CloseCutscene();
            Assert.Same(Game1.contentManager.Load<Song>("Music/evilrobots"), MediaPlayer.Queue.ActiveSong);
        });

        [Fact]
        public void ArrowsMoveThePlayerAWallStopsItAndTheCameraFollows() => Play.Run(g =>
        {
            g.Start(4);
            g.CloseCutscene();
            var start = g.PlayerPos;
            // Half a second of Down must carry the player more than one tile.
            g.Hold(0.5, Keys.Down);
            Assert.True(g.PlayerPos.Y > start.Y + 1);
            g.Hold(2, Keys.Left);
            // The wall at x 0 stops the player's box (0.15 from its left) just beside it.
            Assert.InRange(g.PlayerPos.X, 0.85f, 0.9f);
            // With no key held the camera catches up; its position is in pixels, 32 to a tile, and
            // must end within 4 px of the player.
            g.Hold(2);
            Assert.True(Vector2.Distance(Game1.camera.pos, g.PlayerPos * 32) < 4);
        });

        [Fact]
        public void SpaceWhacksTheEntityInFrontOfThePlayer() => Play.Run(g =>
        {
            var level = g.Start(1);
            g.CloseCutscene();
            // The laser level keeps what GetWhackedEnts returned in its Update.
            int firstCheckpoint = Play.Get<System.Collections.Generic.IDictionary<int, int>>(level, "checkpoints").First(kv => kv.Value == 0).Key;
            // Walk right past x 4.4, let the player stop, then whack; the level's whackedEnts must
            // include that checkpoint within 0.5 s.
            Assert.True(g.Until(() => g.PlayerPos.X > 4.4f, 2, Keys.Right));
            g.Hold(0.3);
            g.Press(Keys.Space);
            Assert.True(g.Until(() => Play.Get<System.Collections.Generic.IEnumerable<int>>(level, "whackedEnts").Contains(firstCheckpoint), 0.5));
        });

        [Fact]
        public void TouchingTheExitOrHoldingOStartsTheNextLevel() => Play.Run(g =>
        {
            g.Start(4);
            g.CloseCutscene();
            // Walk down past y 15.8, then right into the exit, which must make level 5 current
            // within 8 s.
            Assert.True(g.Until(() => g.PlayerPos.Y > 15.8f, 3, Keys.Down));
            Assert.True(g.Until(() => Game1.currentLevel == 5, 8, Keys.Right));
            // O on level 5, the last, returns to the menu at index 0.
            g.Press(Keys.O);
            Assert.Equal(0, Game1.currentLevel);
        });
    }
}

/*
 * Checks what each level's own code does with its map, driving levels 1 to 5 and the ending
 * through the shared Play game. Start(n) reaches level n, CloseCutscene dismisses its cutscene,
 * and Utils.MovePlayerTo puts the player beside whatever is to be whacked, which Space then
 * strikes. Many checks read private level fields through Play.Get, such as shovables, lightsOn,
 * bot_chair_map, chair_state and the animation system's entity_map, so renaming any of these
 * fields breaks the tests. WhackChair serves the chair level: it waits for a chair to begin a
 * fresh flight and times Space from the chair's height and speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kumquat.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Kumquat.Tests
{
    /// <summary>What each level's own code makes of its map, played through Game1.</summary>
    public class LevelTests
    {
        [Fact]
        public void LaserBeamsShovablesAndTheGradStudent() => Play.Run(g =>
        {
            var level = g.Start(1);
            g.CloseCutscene();
            float maxX = 0;
            // maxX tracks the farthest x reached, and sentBack turns true once x falls more than 2
            // below it, which is when a beam has sent the player back.
            Assert.True(g.Until(() => { float x = g.PlayerPos.X; bool sentBack = x < maxX - 2; maxX = Math.Max(maxX, x); return sentBack; }, 12, Keys.Right));
            // Checkpoints at (6,3) and (14,3) stand before the beams of columns 10 and 20.
            Assert.Equal(maxX < 14.2f ? new Vector2(6, 3) : new Vector2(14, 3), g.PlayerPos);

            // From (14,4), facing right after 0.7 s of Right, a whack must push the first shovable
            // to (20,2) within 0.6 s.
            int shovable = Play.Get<List<int>>(level, "shovables")[0];
            level.Utils.MovePlayerTo(new Cell(14, 4));
            g.Hold(0.7, Keys.Right);
            g.Press(Keys.Space);
            Assert.True(g.Until(() => level.TileWorld.GetPosition(shovable) == new Vector2(20, 2), 0.6));

            // From (20,8), facing right, a whack brings up the grad student's line with his
            // avatar.
            level.Utils.MovePlayerTo(new Cell(20, 8));
            g.Hold(0.7, Keys.Right);
            g.Press(Keys.Space);
            Assert.True(g.Until(() => level.Utils.getDialog()?.Text == "Grad Student: MY ROBOTZ GOT SUM FREAKING LAZERS", 0.6));
            Assert.Equal("Avatars/gradstudent", level.Utils.getDialog().avatarAsset);
            // Once the struck line is typed out, Dave's reply waits its full second.
            g.Hold(0.5);
            var line = level.Utils.getDialog();
            Assert.True(g.Until(() => line.isDone, 5));
            Assert.False(g.Until(() => level.Utils.getDialog() != line, 0.95));
            Assert.True(g.Until(() => level.Utils.getDialog() != line, 0.1));
            Assert.Equal("Avatars/dave", level.Utils.getDialog().avatarAsset);
        });

        [Fact]
        public void DarkLightsGoOutEveryFifteenSecondsAndFlickerOnceTheRobotIsWhacked() => Play.Run(g =>
        {
            var level = g.Start(2);
            var started = g.Time;
            g.CloseCutscene();
            Func<bool> lightsOn = () => Play.Get<bool>(level, "lightsOn");
            // The timing starts before CloseCutscene, so the lights go out 15 s after the level
            // starts and come back on at 30 s, each within a few frames.
            Assert.True(g.Until(() => !lightsOn(), 16));
            Assert.InRange((g.Time - started).TotalSeconds, 14.9, 15.2);
            Assert.True(g.Until(lightsOn, 16));
            Assert.InRange((g.Time - started).TotalSeconds, 29.9, 30.2);

            // From (5,7), facing up, the robot is whacked. Until, with a condition that stays
            // false, then counts every change of lightsOn over 0.5 s, and at least four changes
            // are expected.
            level.Utils.MovePlayerTo(new Cell(5, 7));
            g.Hold(0.7, Keys.Up);
            g.Press(Keys.Space);
            g.Hold(0.3);
            int toggles = 0;
            bool last = lightsOn();
            g.Until(() => { if (lightsOn() != last) { toggles++; last = !last; } return false; }, 0.5);
            Assert.True(toggles >= 4, "toggles: " + toggles);
        });

        [Fact]
        public void CardsSendThePlayerBackAndPatrolRobotsWalk() => Play.Run(g =>
        {
            var level = g.Start(3);
            // Walking right into the cards shows the CARDS dialog and puts the player back at
            // (1,1).
            Assert.True(g.Until(() => level.Utils.getDialog()?.Text == "CARDS", 3, Keys.Right));
            Assert.Equal(new Vector2(1, 1), g.PlayerPos);

            // Being within 0.2 of the far checkpoint while heading for checkpoint 0 means the
            // robot reached the far point and turned round; it must then get back near the other
            // one.
            var patrol = level.Utils.getPatrols().Single();
            Func<Vector2> robot = () => level.TileWorld.GetPosition(patrol.Ent);
            Vector2 near = patrol.Checkpoints[0], far = patrol.Checkpoints[1];
            Assert.NotEqual(near, far);
            Assert.True(g.Until(() => patrol.NextCheckpoint == 0 && Vector2.Distance(robot(), far) < 0.2f, 5));
            Assert.True(g.Until(() => Vector2.Distance(robot(), near) < 0.2f, 5));
        });

        [Fact]
        public void PurpleRobotWalksItsLoopAndTurnsPurpleWhenWhacked() => Play.Run(g =>
        {
            var level = g.Start(4);
            g.CloseCutscene();
            var patrol = level.Utils.getPatrols().Single();
            Func<Vector2> robot = () => level.TileWorld.GetPosition(patrol.Ent);
            var reached = new List<Vector2>();
            // Each change of NextCheckpoint records the checkpoint just reached, until four are
            // collected in order around the loop.
            int next = patrol.NextCheckpoint;
            g.Until(() =>
            {
                if (patrol.NextCheckpoint != next) { reached.Add(patrol.Checkpoints[next]); next = patrol.NextCheckpoint; }
                return reached.Count == 4;
            }, 10);
            Assert.Equal(new[] { new Vector2(11, 4), new Vector2(11, 6), new Vector2(6, 6), new Vector2(6, 4) }, reached);

            // Once the robot's x passes 7, the player is put 0.3 to the right of it and 1.2 below
            // it; after the whack its sprite must use the level's purpleseq sequence.
            Assert.True(g.Until(() => robot().X > 7, 1));
            level.Utils.MovePlayerTo(robot() + new Vector2(0.3f, 1.2f));
            g.Press(Keys.Space);
            g.Hold(0.4);
            var sprites = Play.Get<Dictionary<int, AnimInfo>>(level.AnimationSystem, "entity_map");
            Assert.Same(Play.Get<AnimationSequence>(level, "purpleseq"), sprites[patrol.Ent].anim_seq);
        });

        /// <summary>Waits for the chair of the robot in the given column to come back, stands below
        /// it and whacks it as it flies down.</summary>
        static ChairState WhackChair(Play g, Level level, int column, out int bot, out int chair)
        {
            // Picks the robot standing in the given column from the level's robot-to-chair map.
            var pair = Play.Get<Dictionary<int, int>>(level, "bot_chair_map").First(p => level.TileWorld.GetPosition(p.Key).X == column);
            bot = pair.Key;
            int c = chair = pair.Value;
            var state = Play.Get<Dictionary<int, ChairState>>(level, "chair_state")[c];
            // The press height falls as the chair's downward speed grows: at velocity.Y 10,
            // pressAt is 7.5 - 2 = 5.5.
            float pressAt = 7.5f - state.velocity.Y * 0.2f;
            // Waiting for spawned to go false and then true starts the whack on a fresh flight
            // from the chair's base.
            Assert.True(g.Until(() => !state.spawned, 3));
            Assert.True(g.Until(() => state.spawned, 3));
            level.Utils.MovePlayerTo(new Cell(column, 9));
            Assert.True(g.Until(() => level.TileWorld.GetPosition(c).Y >= pressAt, 1));
            g.Press(Keys.Space);
            g.Hold(0.3);
            return state;
        }

        [Fact]
        public void ChairsFlyVanishOnTheWallAndComeBackAndOnlyWeakOnesTurn() => Play.Run(g =>
        {
            var level = g.Start(5);
            g.CloseCutscene();
            var pair = Play.Get<Dictionary<int, int>>(level, "bot_chair_map").First();
            var state = Play.Get<Dictionary<int, ChairState>>(level, "chair_state")[pair.Value];
            Func<Vector2> chairPos = () => level.TileWorld.GetPosition(pair.Value);
            float lowest = 0;
            // lowest keeps the greatest y the chair reaches before it despawns; it must pass 15
            // and then be parked at (0,-100).
            Assert.True(g.Until(() => { lowest = Math.Max(lowest, chairPos().Y); return !state.spawned; }, 3));
            Assert.True(lowest > 15);
            Assert.Equal(new Vector2(0, -100), chairPos());
            var gone = g.Time;
            Assert.True(g.Until(() => state.spawned, 2));
            Assert.Equal(state.base_position, chairPos());
            // The chair respawns at its base position about one second after it vanished.
            Assert.InRange((g.Time - gone).TotalSeconds, 0.95, 1.1);

            // The chair in column 7 turns when whacked, and its robot is then disabled and moved
            // to (0,-100).
            var weak = WhackChair(g, level, 7, out int weakBot, out _);
            Assert.True(weak.turned);
            Assert.True(g.Until(() => !weak.enabled, 1));
            Assert.Equal(new Vector2(0, -100), level.TileWorld.GetPosition(weakBot));

            // The chair in column 12 does not turn: it keeps falling, or it has already despawned.
            var strong = WhackChair(g, level, 12, out _, out int strongChair);
            Assert.False(strong.turned);
            Assert.True(level.TileWorld.GetVelocity(strongChair).Y > 0 || !strong.spawned);
        });

        [Fact]
        public void AfterTheLastLevelTheEndingPlaysAndAFreshMenuComesBack() => Play.Run(g =>
        {
            g.Start(5);
            g.CloseCutscene();
            // The level array is copied before O so the check afterwards can show that every level
            // was replaced by a new object.
            var old = g.Levels.ToArray();
            g.Press(Keys.O);
            Assert.Equal(0, Game1.currentLevel);
            Assert.Empty(g.Levels.Intersect(old));

            // The ending runs as the menu level's cutscene, two scenes each with their own dialog.
            var cs = g.Current.Utils.cutscene;
            Assert.True(cs.hasStarted && !cs.isDone);
            Assert.Equal("Mouse:\n ...Squeak?", g.Current.Utils.getDialog().Text);
            Assert.True(g.Until(() => cs.CurrentScene == 1, 5));
            Assert.Equal("Dave:\n Best. Room. Ever.", g.Current.Utils.getDialog().Text);
            Assert.True(g.Until(() => cs.isDone, 5));
            // Once the ending is done, the menu's song plays.
            g.Hold(0.1);
            Assert.Same(Game1.contentManager.Load<Song>("Music/puzzlerobot"), MediaPlayer.Queue.ActiveSong);

            // Enter on the fresh menu starts the new level 1 object, not the old one.
            var fresh = g.Levels[1];
            g.Press(Keys.Enter);
            Assert.Same(fresh, g.Current);
        });
    }
}

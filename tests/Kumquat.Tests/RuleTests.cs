/*
 * Checks the rules the game's jobs rest on, one engine piece at a time and not through whole-game
 * play. Each piece is stepped by hand with a fixed 1/60 s GameTime. Tests that need the graphics
 * device, content or a level still go through Play.Run so they execute on the game's thread. Test
 * parallelization is turned off for the assembly because every test shares that one game and its
 * thread. Small helpers build each fixture: World makes a walled TileWorld, Dialog makes a
 * DialogTextDisplay, Load loads a level from a single texture, and Recorder captures the objects
 * the loader hands over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kumquat.Levels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kumquat.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// One Update's time: zero total time and 1/60 s elapsed.
        /// </summary>
        static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
        static readonly BoundingBox2 unit = new BoundingBox2(Vector2.Zero, Vector2.One);

        [Fact]
        public void BoxesThatOnlyTouchDoNotIntersect()
        {
            // Boxes that share only an edge do not count as intersecting; a shift of 0.99 does
            // overlap.
            Assert.False(unit.intersects(unit.Translate(new Vector2(1, 0))));
            Assert.False(unit.intersects(unit.Translate(new Vector2(0, -1))));
            Assert.True(unit.intersects(unit.Translate(new Vector2(0.99f, 0.5f))));
        }

        /// <summary>A 10x3 world walled all round, with a wall at column 6.</summary>
        static TileWorld World(Level level)
        {
            // walls is indexed [x, y]. Rows 0 and 2 are solid, and row 1 is open at x 1 to 5 and 7
            // to 8.
            var walls = new bool[10, 3];
            for (int x = 0; x < 10; x++) { walls[x, 0] = walls[x, 2] = true; }
            walls[0, 1] = walls[9, 1] = walls[6, 1] = true;
            var world = new TileWorld();
            world.Initialize(walls, level, false);
            return world;
        }

        [Fact]
        public void CollisionsStopBodiesAtWallsPushPushablesAndLetSensorsBe() => Play.Run(g =>
        {
            var level = new WaxLevel();
            var world = World(level);
            int body = level.NewEntity(), pusher = level.NewEntity(), sensor = level.NewEntity();
            // The pusher starts at x 1 and moves right at 3 units/s for 120 frames, which is 2 s,
            // into the pushable body at 3. The sensor at 2.2 lies in the pusher's path.
            world.CreateEntity(body, new Vector2(3, 1), Vector2.Zero, CollisionClass.Pushable, unit);
            world.CreateEntity(pusher, new Vector2(1, 1), Vector2.Zero, CollisionClass.Unpushable, unit);
            world.CreateEntity(sensor, new Vector2(2.2f, 1), Vector2.Zero, CollisionClass.Sensor, unit);
            bool sensed = false;
            for (int i = 0; i < 120; i++)
            {
                world.SetVelocity(pusher, new Vector2(3, 0));
                world.Update(frame);
                sensed |= world.QueryCollision(sensor).Any(c => c.Col1.Entity == pusher || c.Col2.Entity == pusher);
            }
            // The wall at x 6 holds the body's box so that its x falls between 4.9 and 5. The
            // pusher ends behind the body's left edge within 0.05, and the sensor never moves.
            float bodyX = world.GetPosition(body).X, pusherX = world.GetPosition(pusher).X;
            // The wall at 6 stops the body; the pusher moved it there and passed the sensor.
            Assert.InRange(bodyX, 4.9f, 5f);
            Assert.True(pusherX > 3.5f && pusherX + 1 <= bodyX + 0.05f);
            Assert.True(sensed);
            Assert.Equal(new Vector2(2.2f, 1), world.GetPosition(sensor));
        });

        [Fact]
        public void PatrolHeadsForItsCheckpointAndMovesOnWhenThere() => Play.Run(g =>
        {
            var level = new WaxLevel();
            var world = World(level);
            int robot = level.NewEntity();
            world.CreateEntity(robot, new Vector2(1, 1), Vector2.Zero, CollisionClass.Unpushable, unit);
            // From (1,1) the first Update aims the robot at (4,1) with velocity (2,0). Coming
            // within 0.05 of a checkpoint advances NextCheckpoint, and after the last checkpoint
            // it wraps back to 0.
            var patrol = new Patrol(robot, new List<Vector2> { new Vector2(4, 1), new Vector2(1, 1) });
            patrol.Update(frame, world);
            Assert.Equal(new Vector2(2, 0), world.GetVelocity(robot));
            Assert.Equal(0, patrol.NextCheckpoint);
            world.SetPosition(robot, new Vector2(3.95f, 1));
            patrol.Update(frame, world);
            Assert.Equal(1, patrol.NextCheckpoint);
            world.SetPosition(robot, new Vector2(1.05f, 1));
            patrol.Update(frame, world);
            Assert.Equal(0, patrol.NextCheckpoint);
            // Exactly on its checkpoint the robot stands still for a frame and moves on.
            world.SetPosition(robot, new Vector2(4, 1));
            patrol.Update(frame, world);
            Assert.Equal(Vector2.Zero, world.GetVelocity(robot));
            Assert.Equal(1, patrol.NextCheckpoint);
        });

        [Fact]
        public void TimerCountsInItsOwnUnit()
        {
            // Each timer measures one second in its own unit. After 59 frames, about 0.983 s, none
            // has fired; after 61 frames, about 1.017 s, all have. reset clears the fired state.
            var ms = new Timer(1000, Timer.MILLISECONDS);
            var s = new Timer(1, Timer.SECONDS);
            var ticks = new Timer(TimeSpan.TicksPerSecond, Timer.TICKS);
            for (int i = 0; i < 59; i++) { ms.increment(frame); s.increment(frame); ticks.increment(frame); }
            Assert.False(ms.hasTriggered() || s.hasTriggered() || ticks.hasTriggered());
            for (int i = 0; i < 2; i++) { ms.increment(frame); s.increment(frame); ticks.increment(frame); }
            Assert.True(ms.hasTriggered() && s.hasTriggered() && ticks.hasTriggered());
            ms.reset();
            Assert.False(ms.hasTriggered());
        }

        [Fact]
        public void PidControllerIsSilentInItsDeadZone()
        {
            // An error of 0.05 lies inside the 0.1 dead zone and gives 0. The next expected value
            // treats the previous error as 0, and the one after takes the second gain times the
            // change of error from 2 to 1.
            var pid = new PIDController(0.5f, 0.25f, 0, 0.1f);
            Assert.Equal(0, pid.getNextOutput(frame, 1f, 1.05f));
            Assert.Equal(0.5f * 2 + 0.25f * 2, pid.getNextOutput(frame, 0, 2), 4);
            Assert.Equal(0.5f * 1 + 0.25f * -1, pid.getNextOutput(frame, 1, 2), 4);
            Assert.Equal(Vector2.Zero, pid.getNextVectorOutput(frame, Vector2.One, new Vector2(1.05f, 1)));
        }

        static DialogTextDisplay Dialog(string text, float rate = 0f, string avatar = "Avatars/dave") =>
            new DialogTextDisplay(text, avatar, "Default", 30, 450, 500, 125, rate);

        [Fact]
        public void DialogWrapsBesideTheAvatarWithoutSplittingWordsAndPages() => Play.Run(g =>
        {
            // (500 - 100 avatar - 5) / 11 px gives lines of at most 35 characters.
            var dialog = Dialog("Dave:\n" + string.Join(" ", Enumerable.Repeat("word", 60)));
            // The first update builds the word-wrapped lines.
            dialog.update(frame);
            var lines = Play.Get<List<string>>(dialog, "wordWrappedLines");
            Assert.Equal("Dave:\n", lines[0]);
            // A line of at most 35 characters can carry one trailing space or newline, which
            // allows 36. No word is split, and all 60 words survive the wrapping.
            Assert.All(lines, l => Assert.True(l.Length <= 36 && l.Trim().Split(' ').All(w => w == "word" || w == "Dave:"), l));
            Assert.Equal(60, string.Concat(lines).Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Count(w => w == "word"));

            while (!dialog.isDone) dialog.update(frame);
            // The page height is (125 - 15) / LineSpacing whole lines; a LineSpacing of 22, for
            // example, would give 5.
            int perPage = Play.Get<int>(dialog, "maxLinesPerPage");
            Assert.Equal((125 - 15) / Game1.contentManager.Load<SpriteFont>("Default").LineSpacing, perPage);
            var shown = Play.Get<string>(dialog, "toDisplay");
            // The last page scrolls the first lines away and ends on the last line.
            Assert.DoesNotContain("Dave:", shown);
            Assert.EndsWith(lines.Last().TrimEnd('\n'), shown);

            // At 20 ms a frame a 50 ms rate types one character each third frame, with no burst
            // for the 10 ms it overshoots: seven steps finish "Dave:\n", three more start a line.
            var typed = Dialog("Dave:\nword word", 0.05f);
            for (int i = 0; i < 30; i++) typed.update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(20)));
            Assert.Equal("Dave:\nwor", Play.Get<string>(typed, "toDisplay"));

            // An empty avatar name shows the ERROR texture.
            var blank = Dialog("Hi", 0.05f, "");
            // With an empty avatar name the dialog loads the ERROR texture as its avatar.
            blank.update(frame);
            Assert.Same(Game1.contentManager.Load<Texture2D>("ERROR"), Play.Get<Texture2D>(blank, "avatar"));
        });

        /// <summary>Loads the level from one map serving as object, render and tile map.</summary>
        static void Load(Level level, Texture2D map) =>
            new LevelLoader().LoadLevel(new LevelData
            {
                Level = level, ObjectMap = map, RenderMap = map, TileSheet = map,
                CellDictionary = new Dictionary<Color, Cell>(),
            });

        [Fact]
        public void CoffeeStreamBesideACrossingOfAnotherPathTurnsTowardIt() => Play.Run(g =>
        {
            // Path 1 runs from its pot at (0,1) right, turns down at (2,1) through path 0's
            // crossing at (2,2) to its pot at (2,4); path 0 runs along row 2.
            Color o = Color.White, pot0 = new Color(234, 247, 32), s0 = new Color(74, 233, 74), cross0 = new Color(0, 35, 215),
                pot1 = new Color(234, 247, 33), s1 = new Color(247, 32, 67);
            // SetData fills the 5x5 map row by row. Path 1 has its pot at (0,1), runs along row 1
            // to (2,1), then down column 2 through path 0's crossing at (2,2) to its pot at (2,4).
            var map = new Texture2D(Game1.graphicsDevice, 5, 5);
            map.SetData(new[] { o, o, o, o, o,  pot1, s1, s1, o, o,  pot0, s0, cross0, s0, pot0,  o, o, s1, o, o,  o, o, pot1, o, o });
            var level = new CoffeeLevel();
            Load(level, map);
            var sprites = Play.Get<Dictionary<int, AnimInfo>>(level.AnimationSystem, "entity_map");
            // Exactly one sprite entity sits at the turn (2,1), and it must show the level's
            // corner_tr sequence.
            int turn = sprites.Keys.Single(e => level.TileWorld.GetPosition(e) == new Vector2(2, 1));
            Assert.Same(Play.Get<AnimationSequence>(level, "corner_tr"), sprites[turn].anim_seq);
        });

        class Recorder : Level
        {
            /// <summary>
            /// Records each ObjectAdded call in the order the loader makes it.
            /// </summary>
            public readonly List<(Cell, Color)> Objects = new List<(Cell, Color)>();
            public override void ObjectAdded(Cell cell, Color color) => Objects.Add((cell, color));
        }

        [Fact]
        public void LevelLoaderMakesBlackWallsAndHandsOnEveryOtherColour() => Play.Run(g =>
        {
            var map = new Texture2D(Game1.graphicsDevice, 3, 2);
            // Row by row, this is (0,0) black, (1,0) white, (2,0) red, (0,1) white, (1,1) lime and
            // (2,1) black.
            map.SetData(new[] { Color.Black, Color.White, Color.Red, Color.White, Color.Lime, Color.Black });
            var level = new Recorder();
            Load(level, map);
            // Black cells become walls, and white cells become neither walls nor objects. Every
            // other colour, black included, is handed to ObjectAdded in row order.
            Assert.True(level.TileWorld.isWall(0, 0) && level.TileWorld.isWall(2, 1));
            Assert.False(level.TileWorld.isWall(1, 0) || level.TileWorld.isWall(2, 0) || level.TileWorld.isWall(1, 1));
            Assert.Equal(new[] { (new Cell(0, 0), Color.Black), (new Cell(2, 0), Color.Red), (new Cell(1, 1), Color.Lime), (new Cell(2, 1), Color.Black) }, level.Objects);
        });
    }
}

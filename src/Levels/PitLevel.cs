/*
 * Runs a level with pushable lime blocks, robots that turn when they hit blocks or walls and stop
 * in pits, and a grad entity whose two dialog lines play when the player strikes it. Initialize
 * creates the player and weapon entities, and ObjectAdded later places them when it meets the
 * player colour. ObjectAdded also fills the block, robot and pit sets and stores each robot's
 * force. Each Update runs the dialog first, which also reads the player's whacks into
 * playerWhacks. It then uses those whacks to push blocks and finally steps every robot.
 */
using Kumquat;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic ;
using System.Linq;
namespace Kumquat.Levels
{
    public class PitLevel : Level
    {
        private static readonly Color COL_BOX = new Color(120, 120, 120);
        private static readonly Color COL_ROBOT = new Color(180, 180, 180);
        private static readonly Color COL_PIT = new Color(111, 49, 152);
        private static readonly Color COL_GRAD = new Color(255,128,00);
        private static readonly BoundingBox2 bbox = new BoundingBox2(Vector2.Zero, Vector2.One);

        private String dialog1 = "Grad Student:\n Frazzle Snazzle";
        private String dialog2 = "Dave:\n Blibble Blabble";

        private HashSet<int> blocks = new HashSet<int>();
        private HashSet<int> robots = new HashSet<int>();
        private HashSet<int> pits = new HashSet<int>();
        /// <summary>
        /// Force each robot moves with; every robot id is added here together with robots, which
        /// Update relies on when it indexes this table by id.
        /// </summary>
        private Dictionary<int, Vector2> bot_forces = new Dictionary<int, Vector2>();

        private int player;
        private int weapon;

        /// <summary>
        /// One-second delay used both between dialog lines and before closing the last line.
        /// </summary>
        private Timer nextDialog = new Timer(1000f, Timer.MILLISECONDS);

        /// <summary>
        /// Single id for the grad entity; if the map has several grad-coloured cells, the last one
        /// placed is kept.
        /// </summary>
        private int grad;
        private String[] dialogs = new String[2];
        /// <summary>
        /// Index into dialogs of the line currently shown, or the one to repeat when grad is
        /// struck.
        /// </summary>
        private int currentDialog;

        /// <summary>
        /// Set by runDialog each frame and read by hitAndMoveStuff, so runDialog must run first in
        /// Update.
        /// </summary>
        private IEnumerable<int> playerWhacks;

        public override void Initialize()
        {
            // Both ids are made here so ObjectAdded can give them bodies when it meets the player
            // colour.
            player = NewEntity();
            weapon = NewEntity();
            PlayerSystem.Initialize(TileWorld, AnimationSystem, player);
            dialogs[0] = dialog1;
            dialogs[1] = dialog2;
            currentDialog = 0;
        }

        /**
         * runs the dialog sequence
         */

        private void runDialog(GameTime time)
        {
            if (Utils.getDialog() != null && Utils.getDialog().isDone && currentDialog < dialogs.Length - 1)
            {
                if (nextDialog.hasTriggered())
                {
                    currentDialog++;
                    Utils.StartDialogText(dialogs[currentDialog], "ERROR");
                    nextDialog.reset();
                }
                else
                    nextDialog.increment(time);
            }
            else if (Utils.getDialog() == null || Utils.getDialog().isDone)
            {
                // Otherwise, once no dialog is showing or the last line has finished, the timer or
                // the Enter key ends the sequence and rewinds to the first line.
                if (nextDialog.hasTriggered() || Keyboard.GetState().IsKeyDown(Keys.Enter))
                {
                    currentDialog = 0;
                    Utils.StopDialogText();
                }
                else
                { 
                    nextDialog.increment(time);
                }
            }
            playerWhacks = Utils.GetWhacks();
            // Striking the grad entity shows the current line again, and the next line waits its
            // full second after it.
            if (playerWhacks != null && playerWhacks.Contains(grad))
            {
                Utils.StartDialogText(dialogs[currentDialog], "ERROR");
                nextDialog.reset();
            }
        }

        /**
         * exists because the previous method was too large.  Controls the collision physics and motion
         */

        private void hitAndMoveStuff(GameTime time, HashSet<int> hittable_objects)
        {
            if (playerWhacks != null)
            {
                // Each block struck this frame moves one whole tile in the direction the player
                // faces.
                foreach (int b in hittable_objects)
                {
                    if (playerWhacks.Contains(b))
                    {
                        Direction playerDir = AnimationSystem.GetDirection(player);
                        // Up, and any direction not listed below, pushes toward negative Y.
                        Vector2 playerDirection = new Vector2(0, -1);
                        switch (playerDir)
                        {
                            case Direction.Left: playerDirection = new Vector2(-1, 0); break;
                            case Direction.Down: playerDirection = new Vector2(0, 1); break;
                            case Direction.Right: playerDirection = new Vector2(1, 0); break;
                        }
                        Vector2 currentPosition = TileWorld.GetPosition(b);
                        currentPosition += playerDirection;
                        // The block is moved by setting its position rather than by applying a
                        // force.
                        TileWorld.SetPosition(b, currentPosition);
                        TileWorld.updatePositionOf(b, time);
                    }
                }
            }
        }

        /**
         * the main loop
         */

        public override void Update(GameTime time)
        {
            base.Update(time);
            TileWorld.QueryCollision(player); //we don't use the value because we are overriding the collision
            runDialog(time);
            hitAndMoveStuff(time, blocks);
            foreach (int bot in robots)
            {
                // The stored force is applied every frame; after a pit it is zero.
                TileWorld.ApplyForce(bot, bot_forces[bot]);
                List<Collision> col_list = TileWorld.QueryCollision(bot);
                foreach (Collision c in col_list)
                {
                    int other = c.Col1.Entity == bot ? c.Col2.Entity : c.Col1.Entity;
                    if (blocks.Contains(other) || TileWorld.cClass(other).Equals(CollisionClass.Wall))
                    {
                        Vector2 cur_force = TileWorld.GetForce(bot);
                        // Turns the force a quarter turn, so (x, y) becomes (y, -x). A robot
                        // starting at (0, -0.5) goes up, then after each hit goes left (-0.5, 0),
                        // down (0, 0.5), right (0.5, 0) and back up. The force is read back from
                        // TileWorld, not from bot_forces.
                        Vector2 new_force = new Vector2(cur_force.Y, -cur_force.X);
                        TileWorld.ApplyForce(bot, new_force);
                        bot_forces[bot] = new_force;
                    }
                    else if (pits.Contains(other))
                    {
                        // A robot touching a pit is snapped onto the pit's tile and its stored
                        // force is set to zero.
                        Vector2 fall_pos = TileWorld.GetPosition(other);
                        TileWorld.SetPosition(bot, fall_pos);
                        TileWorld.updatePositionOf(bot, time);
                        bot_forces[bot] = Vector2.Zero;
                    }
                }
            }
        }

        public override void Render(GameTime time)
        {
            base.Render(time);
        }

        public override void ObjectAdded(Cell cell, Color color)
        {
            if (color == COL_BOX)
            {
                int ent = NewEntity();
                AnimationSequence seq = Utils.make_a_lime();

                blocks.Add(ent);

                // Blocks fill the whole tile; hitAndMoveStuff moves them by position when they are
                // struck.
                TileWorld.CreateEntity(ent, new Vector2(cell.X, cell.Y), Vector2.Zero,
                    CollisionClass.Unpushable, new BoundingBox2(new Vector2(.00f, .00f), new Vector2(1f, 1f)));
                AnimationSystem.CreateEntity(ent, seq, Animation.Default, Direction.Up);
            }
            else if (color == COL_ROBOT)
            {
                int ent = NewEntity();
                AnimationSequence seq = Utils.make_a_manseq();
                robots.Add(ent);
                TileWorld.CreateEntity(ent, new Vector2(cell.X, cell.Y), new Vector2(0, 0),
                    CollisionClass.Unpushable, new BoundingBox2(new Vector2(.15f, .15f), new Vector2(.85f, .85f)));
                AnimationSystem.CreateEntity(ent, seq, Animation.Default, Direction.Up);
                // Every robot starts moving up; the same force is stored so Update can reapply and
                // rotate it.
                TileWorld.ApplyForce(ent, new Vector2(0, -.5f));
                bot_forces.Add(ent, new Vector2(0, -.5f));
            }
            else if (color == COL_PIT)
            {
                int ent = NewEntity();
                AnimationSequence seq = Utils.make_a_purple();
                pits.Add(ent);
                TileWorld.CreateEntity(ent, new Vector2(cell.X, cell.Y), Vector2.Zero, CollisionClass.Sensor, bbox);
                AnimationSystem.CreateEntity(ent, seq, Animation.Default, Direction.Up);
            }
            else if (color == COL_GRAD)
            {
                grad = NewEntity();
                AnimationSequence seq = Utils.make_a_manseq();
                AnimationSystem.CreateEntity(grad, seq, Animation.Default, Direction.Down);
                TileWorld.CreateEntity(grad, new Vector2(cell.X, cell.Y), Vector2.Zero,
                CollisionClass.Unpushable, new BoundingBox2(new Vector2(.0f, .00f), new Vector2(1f, 1f)));
            }
            else if (color == Level.COL_PLAYER)
            {
                AnimationSequence seq = Utils.make_a_manseq();
                AnimationSystem.CreateEntity(player, seq, Animation.Default, Direction.Up);
                TileWorld.CreateEntity(player, new Vector2(cell.X, cell.Y), new Vector2(0, 0), CollisionClass.Pushable,
                    new BoundingBox2(new Vector2(.15f, .15f), new Vector2(.85f, .85f)));
                // The weapon body starts at the origin as a full-tile sensor.
                TileWorld.CreateEntity(weapon, Vector2.Zero, new Vector2(0, 0), CollisionClass.Sensor,
                    new BoundingBox2(new Vector2(.0f, .00f), new Vector2(1f, 1f)));
            }
        }
    }
}

/*
 * Level with one robot that patrols a fixed loop and turns purple when the player whacks it,
 * playing a sound at its position. Initialize creates the robot and its patrol. Update checks the
 * player's whacked entities before the base update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
namespace Kumquat.Levels
{
    public class PurpleLevel : Level
    {
        AnimationSequence purpleseq;
        private SoundEffect purple_sfx;


        private int robot;

        public override void Initialize()
        {

            robot = Utils.MakeRobot(new Cell(6,4));
            // The robot's collision box is inset by 0.15 on each side within its tile, and the
            // robot cannot be pushed.
            this.TileWorld.CreateEntity(robot, new Vector2(6,4), Vector2.Zero, CollisionClass.Unpushable, new BoundingBox2(new Vector2(0.15f, 0.15f), new Vector2(0.85f, 0.85f)));
            purpleseq = Kumquat.Utils.make_a_purple_robot();
            purple_sfx = Game1.contentManager.Load<SoundEffect>("SFX/purple");

            // The waypoints trace a rectangle that ends back at the start cell (6, 4).
            var pathf = new List<Vector2>();
            pathf.Add(new Vector2(11, 4));
            pathf.Add(new Vector2(11, 6));
            pathf.Add(new Vector2(6, 6));
            pathf.Add(new Vector2(6, 4));
            Utils.AddPatrol(new Patrol(robot, pathf));
        }

        public override void Update(GameTime time)
        {
            
            IEnumerable<int> list = PlayerSystem.GetWhackedEnts();

            foreach (int p in list)
            {

                if (p == robot)
                {
                    SoundSystem.PlaySFX(purple_sfx, 1, TileWorld.GetPosition(robot));
                   
                    // Removing the entity first lets it be re-created with the purple sequence,
                    // facing up.
                    AnimationSystem.RemoveEntity(robot);
                    AnimationSystem.CreateEntity(robot, purpleseq, Animation.Default, Direction.Up);

                }
            }

            base.Update(time);
        }

        public override void Render(GameTime time)
        {
            
            base.Render(time);
        }
        public override void ObjectAdded(Cell cell, Color color)
        {
            Utils.AddCommonObject(cell, color);
        }
    }
}

/*
 * Runs a level where robots send chairs across the map, defines the per-chair state behind it, and
 * places entities from the level image. ObjectAdded creates each robot with a chair one cell below
 * and a ChairState chosen by the robot's color. Each Update walks every robot-chair pair: a live
 * chair moves at its velocity until its travel distance runs out or a collision parks it at (0,
 * -100), where it counts down to respawn at its base position. Whacking a chair not marked strong
 * reverses it, and a reversed chair that hits a robot removes both for good.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat.Levels
{
    /// <summary>
    /// Timing and motion of one chair, in milliseconds and in velocity units per second. The
    /// default gives a 4000 ms respawn delay and 20 units of travel at speed 10.
    /// </summary>
    public class ChairState
    {
        /// <summary>
        /// Delay in ms before a parked chair reappears; copied into respawn each time it is parked.
        /// </summary>
        public int lifespan;
        /// <summary>
        /// Countdown in ms while parked.
        /// </summary>
        public int respawn;
        /// <summary>
        /// Travel distance restored to dist_tl on each respawn.
        /// </summary>
        public float despawn_dist;
        /// <summary>
        /// Remaining travel before an unturned chair is parked; shrinks by velocity.Y per second.
        /// </summary>
        public float dist_tl; //distance traveled
        /// <summary>
        /// Set by a whack; negates the Y velocity and stops the distance limit from parking the
        /// chair.
        /// </summary>
        public bool turned;
        /// <summary>
        /// False while parked at (0, -100) and counting down.
        /// </summary>
        public bool spawned;
        /// <summary>
        /// Once false, Update skips the chair for good.
        /// </summary>
        public bool enabled;
        public Vector2 base_position;
        public Vector2 velocity;

        public ChairState()
        {
            lifespan = 4000;
            respawn = 0;
            despawn_dist = 20;
            dist_tl = 20;
            base_position = new Vector2(1, 1);
            velocity = new Vector2(0, 10);
            turned = false;
            spawned = true;
            enabled = true;
        }
        /// <summary>
        /// Starts the chair out, unturned and enabled; dist_tl can differ from despawn_dist so the
        /// first trip has its own length.
        /// </summary>
        public ChairState(int lifespan,int respawn,float despawn_dist,float dist_tl,Vector2 velocity, Vector2 base_position)
        {
            this.lifespan = lifespan;
            this.respawn = respawn;
            this.despawn_dist = despawn_dist;
            this.dist_tl = dist_tl;
            this.base_position = base_position;
            this.velocity = velocity;
            turned = false;
            spawned = true;
            enabled = true;
        }
    }

    public class ChairLevel : Level
    {
        private int player;
        /// <summary>
        /// Robot entity to its chair entity; Update moves only the chairs, and the keys tell it
        /// which entities are robots a chair can hit.
        /// </summary>
        private Dictionary<int, int> bot_chair_map;
        private Dictionary<int, ChairState> chair_state; // map from chair ent id to its state
        /// <summary>
        /// Robots and chairs of the blue and yellow kinds; chairs listed here ignore whacks.
        /// </summary>
        private List<int> strong_ents;
        private static readonly Color COL_WK_BOT = Color.Cyan; // weak robot
        private static readonly Color COL_ST_BOT = Color.Blue; // Strong robot
        private static readonly Color COL_LS_BOT = Color.Yellow; // Less dangerous robot


        /// <summary>
        /// ObjectAdded and Update use these collections, so they have to be created before either
        /// runs.
        /// </summary>
        public override void Initialize()
        {
            chair_state = new Dictionary<int, ChairState>();
            bot_chair_map = new Dictionary<int, int>();
            strong_ents = new List<int>();


        }


        public override void Update(GameTime time)
        {
            base.Update(time);
            IEnumerable<int> touched_ents = PlayerSystem.GetWhackedEnts();

            foreach (KeyValuePair<int, int> p in bot_chair_map)
            {
                if (chair_state[p.Value].enabled)
                {
                    if (chair_state[p.Value].spawned)
                    {
                        // Each collision partner decides the chair's fate: a wall or an unturned
                        // hit on a robot parks it, a turned hit on a robot removes it and that
                        // robot.
                        List<Collision> col = TileWorld.QueryCollision(p.Value);
                        foreach (Collision c in col)
                        {
                            int tocheck = (c.Col1.Entity != p.Value) ? c.Col1.Entity : c.Col2.Entity;
                            if (TileWorld.cClass(tocheck) == CollisionClass.Wall)
                            {
                                // (0, -100) is the parking spot used throughout; the countdown
                                // restarts from lifespan.
                                TileWorld.SetPosition(p.Value, new Vector2(0, -100));
                                chair_state[p.Value].respawn = chair_state[p.Value].lifespan;
                                chair_state[p.Value].spawned = false;
                            }
                            else if (tocheck == player)
                            {
                                // Touching the player parks the chair only if the player's own
                                // collision list holds this chair at least twice and the player is
                                // also touching a wall.
                                List<Collision> cross_col = TileWorld.QueryCollision(player);
                                bool wall = false;
                                int count = 0;
                                foreach (Collision cross_c in cross_col)
                                {
                                    int cross_tocheck = (cross_c.Col1.Entity != player) ? cross_c.Col1.Entity : cross_c.Col2.Entity;
                                    if (TileWorld.cClass(cross_tocheck) == CollisionClass.Wall) wall = true;
                                    if (cross_tocheck == p.Value) count++;
                                }
                                if (count >= 2)
                                {
                                    if (wall == true)
                                    {
                                        TileWorld.SetPosition(p.Value, new Vector2(0, -100));
                                        chair_state[p.Value].respawn = chair_state[p.Value].lifespan;
                                        chair_state[p.Value].spawned = false;
                                    }
                                }
                            }
                            else if (bot_chair_map.Keys.Contains(tocheck))
                            {
                                // A turned chair hitting any robot disables itself and parks that
                                // robot; the robot's own chair, if a different one, keeps running.
                                if (chair_state[p.Value].turned)
                                {
                                    TileWorld.SetPosition(p.Value, new Vector2(0, -100));
                                    chair_state[p.Value].enabled = false;
                                    TileWorld.SetPosition(tocheck, new Vector2(0, -100));
                                }
                                else
                                {
                                    TileWorld.SetPosition(p.Value, new Vector2(0, -100));
                                    chair_state[p.Value].respawn = chair_state[p.Value].lifespan;
                                    chair_state[p.Value].spawned = false;
                                }
                            }
                        }
                        // The loop above may have parked the chair, so whacks and motion apply
                        // only if it is still out.
                        if (chair_state[p.Value].spawned)
                        {
                            if (!strong_ents.Contains(p.Value))
                            {
                                if (touched_ents.Contains(p.Value))
                                {
                                    chair_state[p.Value].turned = true;
                                }
                            }
                            // Distance shrinks by speed times elapsed seconds: at velocity Y 20
                            // and a 16 ms frame, 20 * 16 / 1000 = 0.32 per frame, so 20 units last
                            // about one second.
                            chair_state[p.Value].dist_tl -= (chair_state[p.Value].velocity.Y * time.ElapsedGameTime.Milliseconds) / 1000;
                            if (chair_state[p.Value].turned)
                            {
                                // A turned chair moves with Y negated, back the way it came; it
                                // keeps losing distance but only a collision can park it.
                                TileWorld.SetVelocity(p.Value, chair_state[p.Value].velocity * new Vector2(1, -1));
                            }
                            else
                            {
                                TileWorld.SetVelocity(p.Value, chair_state[p.Value].velocity);
                            }
                            if ((!chair_state[p.Value].turned) && (chair_state[p.Value].dist_tl < 0))
                            {
                                TileWorld.SetPosition(p.Value, new Vector2(0, -100));
                                chair_state[p.Value].spawned = false;
                                chair_state[p.Value].respawn = chair_state[p.Value].lifespan;
                            }
                        }
                    }
                    else
                    {
                        chair_state[p.Value].respawn -= time.ElapsedGameTime.Milliseconds;
                        // The chair reappears once more than lifespan milliseconds have passed, at
                        // base_position with its full travel distance, unturned.
                        if (chair_state[p.Value].respawn < 0)
                        {
                            TileWorld.SetPosition(p.Value, chair_state[p.Value].base_position);
                            chair_state[p.Value].dist_tl = chair_state[p.Value].despawn_dist;
                            chair_state[p.Value].turned = false;
                            chair_state[p.Value].spawned = true;
                        }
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
            // Every robot color gives a robot at the cell and a chair one cell below, both
            // unpushable with a box inset 0.15 on each side.
            if (color == COL_ST_BOT || color == COL_WK_BOT || color == COL_LS_BOT)
            {
                AnimationSequence robot = Utils.make_a_robot();
                AnimationSequence chair = Utils.make_a_chairseq();
                int bot = NewEntity();
                TileWorld.CreateEntity(bot, new Vector2(cell.X, cell.Y), new Vector2(0, 0),
                    CollisionClass.Unpushable, new BoundingBox2(new Vector2(.15f, .15f), new Vector2(.85f, .85f)));
                AnimationSystem.CreateEntity(bot, robot, Animation.Default, Direction.Down);
                int chair_ent = NewEntity();
                TileWorld.CreateEntity(chair_ent, new Vector2(cell.X, cell.Y + 1), new Vector2(0, 0),
                    CollisionClass.Unpushable, new BoundingBox2(new Vector2(.15f, .15f), new Vector2(.85f, .85f)));
                AnimationSystem.CreateEntity(chair_ent, chair, Animation.Default, Direction.Down);
                bot_chair_map.Add(bot, chair_ent);
                if (color == COL_ST_BOT)
                {
                    //the counter for being strong lasts much less time than being normal.
                    strong_ents.Add(bot);
                    strong_ents.Add(chair_ent);
                    // Blue: 500 ms respawn, speed 15, 24 units per trip after a respawn but 24 -
                    // cell.Y on the first; a robot at Y = 4 gives a first trip of 20.
                    chair_state.Add(chair_ent, new ChairState(500, 0, 24, 24 - cell.Y, new Vector2(0, 15), new Vector2(cell.X, cell.Y + 1)));

                }
                else if (color == COL_LS_BOT)
                {
                    strong_ents.Add(bot);
                    strong_ents.Add(chair_ent);
                    // Yellow: 250 ms respawn and 28 units at speed 15 on every trip.
                    chair_state.Add(chair_ent, new ChairState(250, 0, 28, 28, new Vector2(0, 15), new Vector2(cell.X, cell.Y + 1)));
                }
                else
                {
                    // Cyan: 1000 ms respawn and 20 units at speed 20, about one second per trip;
                    // only these chairs can be turned by a whack.
                    chair_state.Add(chair_ent, new ChairState(1000, 0, 20, 20, new Vector2(0, 20), new Vector2(cell.X, cell.Y + 1)));
                }
            }

            // The player entity is made here and handed to PlayerSystem, whose whacked set Update
            // reads.
            if (color == COL_PLAYER)
            {
                player = Utils.MakePlayer(cell);
                PlayerSystem.Initialize(TileWorld, AnimationSystem, player);
            }
            if (color == COL_EXIT)
            {
                Utils.MakeExit(cell);
            }
        }
    }
}

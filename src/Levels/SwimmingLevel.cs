/*
 * Builds a swimming level from a colour-coded map and keeps the player out of open water unless
 * they are riding a moving bot. ObjectAdded runs for each map cell: water colours become static
 * sensor tiles, shades of pure green record patrol waypoints and lay a water tile under each, and
 * shades of pure red spawn bots that each sit on a water tile of their own. Initialize must run
 * first, because ObjectAdded writes into the waypoint slots and index map that it allocates. Once
 * every bot and waypoint has been read, each bot is given a Patrol over its cycle. Each Update
 * then moves the respawn point to whichever landing zone the player stands in, copies a bot's
 * velocity onto the player when they touch, and sends the player back to the respawn point when
 * they touch water without a bot.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat.Levels {
    public class SwimmingLevel : Level {

        /// <summary>
        /// Entity id of the player, set when the player colour is read in ObjectAdded.
        /// </summary>
        private int player;
        /// <summary>
        /// Respawn point used when the player lands in water; Update replaces it with one of chkpts
        /// whenever the player stands inside a landing zone, and it holds the default zero vector
        /// until then.
        /// </summary>
        private Vector2 last_land;
        /// <summary>
        /// One waypoint list per patrol cycle, sized by cyc_lens in Initialize and filled slot by
        /// slot as patrol colours are read.
        /// </summary>
        private List<List<Vector2>> turtle_cycles;
        /// <summary>
        /// Respawn positions in tile units; entry k belongs to the k-th zone tested in Update.
        /// </summary>
        private List<Vector2> chkpts;

        /// <summary>
        /// Bot entity ids indexed by robot colour shade, so slot i lines up with bot_pat_map[i] and
        /// bot_index_map[i]; its 20 slots match the 20 entries of COL_ROBOTS.
        /// </summary>
        private int[] bot_list;
        /// <summary>
        /// Maps a global waypoint index, meaning a position in COL_PATROL, to the cycle that
        /// waypoint belongs to.
        /// </summary>
        private List<int> pat_map;

        /// <summary>
        /// Ids of every tile that Update treats as water, including the tiles laid under waypoints
        /// and bots.
        /// </summary>
        private List<int> water_list;

        /// <summary>
        /// Counts of patrol and robot cells matched so far; when both reach their table lengths,
        /// ObjectAdded builds the patrols and zeroes both counts.
        /// </summary>
        private int pats_read;
        private int bots_read;

        public override void Initialize() {
            turtle_cycles = new List<List<Vector2>>();

            bot_list = new int[20];
            pat_map = new List<int>();

            water_list = new List<int>();

            chkpts = new List<Vector2>();

            pats_read = 0;
            bots_read = 0;

            // Order matters: Update assigns chkpts[0], [1] and [2] for the zones it tests in that
            // same order.
            chkpts.Add(new Vector2(32f, 25f));
            chkpts.Add(new Vector2(14f, 8f));
            chkpts.Add(new Vector2(4f, 4f));

            // Walks the cycles in order, so pat_map gets cyc_lens[c] copies of c (four 0s, then
            // eight 1s, and so on), and its 38 entries line up one-to-one with COL_PATROL. The
            // zero vectors are placeholders that ObjectAdded overwrites.
            for (int c = 0; c < cyc_lens.Length; c++) {
                turtle_cycles.Add(new List<Vector2>(cyc_lens[c]));
                for (int i = 0; i < cyc_lens[c]; i++) {
                    pat_map.Add(c);
                    turtle_cycles[c].Add(Vector2.Zero);
                }
            }

        }
        public override void Update(GameTime time) {
            base.Update(time);

            Vector2 pos = TileWorld.GetPosition(player);

            // The three zones are disjoint rectangles in tile coordinates, so at most one assigns
            // last_land per frame; outside all of them the earlier checkpoint is kept.
            if (pos.X >= 25f && pos.Y >= 20f)
                last_land = chkpts[0];
            if (pos.X >= 12f && pos.X <= 15f &&
                pos.Y >= 2f && pos.Y <= 13f)
                last_land = chkpts[1];
            if (pos.X <= 6f && pos.Y <= 7f)
                last_land = chkpts[2];

            List<Collision> cols = TileWorld.QueryCollision(player);
            bool in_water = false;
            bool onBot = false;

            // A bot contact wins outright: the player takes the bot's velocity so it drifts with
            // it, and the loop stops, so no later contact is looked at.
            foreach (var col in cols) {
                int other = (col.Col1.Entity != player)
                    ? col.Col1.Entity
                    : col.Col2.Entity;

                if (bot_list.Contains(other)) {
                    TileWorld.SetVelocity(player,
                            TileWorld.GetVelocity(other));
                    onBot = true;
                    break;
                } else {
                    // The in_water guard only skips the list search once water has already been
                    // found.
                    if (!in_water && water_list.Contains(other)) {
                        in_water = true;
                    }
                }
            }

            // Touching water is allowed while on a bot; otherwise the player is moved straight
            // back to last_land.
            if (in_water && !onBot)
                TileWorld.SetPosition(player, last_land);

        }

        /// <summary>
        /// Drawing is left entirely to the base level.
        /// </summary>
        public override void Render(GameTime time) {
            base.Render(time);
        }

        /// <summary>
        /// For each robot shade i, the patrol cycle its bot follows; for example, bot 3 follows
        /// cycle 1.
        /// </summary>
        private int[] bot_pat_map = {
            0, 1, 1, 1, 2, 2, 3, 3, 3, 4,
            4, 4, 5, 5, 5, 6, 6, 6, 7, 7 };
        /// <summary>
        /// For each robot shade i, the slot within its cycle where its Patrol starts; each value is
        /// below that cycle's length, so bot 14 starts at slot 5 of the six-point cycle 5.
        /// </summary>
        private int[] bot_index_map = {
            2, 0, 1, 4, 1, 2, 0, 2, 2, 0,
            2, 2, 0, 0, 5, 2, 3, 3, 2, 3 };

        /// <summary>
        /// Number of waypoints in each of the eight cycles; they sum to 38, the length of
        /// COL_PATROL.
        /// </summary>
        private int[] cyc_lens = { 4, 8, 4, 4, 4, 6, 4, 4 };

        /// <summary>
        /// Global index of each cycle's first waypoint, the running sum of cyc_lens; subtracting it
        /// turns a COL_PATROL index into a slot within the cycle.
        /// </summary>
        private int[] pat_bound = { 0, 4, 12, 16, 20, 24, 30, 34 };

        /// <summary>
        /// Animation drawn under the waypoints and bots of each cycle: values 0, 1 and 2 select
        /// path1, path2 and path3.
        /// </summary>
        private int[] path_type = { 0, 1, 0, 0, 1, 2, 1, 0 };

        /// <summary>
        /// Waypoint marker colours are pure green shades stepping by 6, and a colour's position in
        /// the array is its global waypoint index.
        /// </summary>
        private static readonly Color[] COL_PATROL = {
            new Color(  0,   6,   0 ),
            new Color(  0,  12,   0 ),
            new Color(  0,  18,   0 ),
            new Color(  0,  24,   0 ),
            new Color(  0,  30,   0 ),
            new Color(  0,  36,   0 ),
            new Color(  0,  42,   0 ),
            new Color(  0,  48,   0 ),
            new Color(  0,  54,   0 ),
            new Color(  0,  60,   0 ),
            new Color(  0,  66,   0 ),
            new Color(  0,  72,   0 ),
            new Color(  0,  78,   0 ),
            new Color(  0,  84,   0 ),
            new Color(  0,  90,   0 ),
            new Color(  0,  96,   0 ),
            new Color(  0, 102,   0 ),
            new Color(  0, 108,   0 ),
            new Color(  0, 114,   0 ),
            new Color(  0, 120,   0 ),
            new Color(  0, 126,   0 ),
            new Color(  0, 132,   0 ),
            new Color(  0, 138,   0 ),
            new Color(  0, 144,   0 ),
            new Color(  0, 150,   0 ),
            new Color(  0, 156,   0 ),
            new Color(  0, 162,   0 ),
            new Color(  0, 168,   0 ),
            new Color(  0, 174,   0 ),
            new Color(  0, 180,   0 ),
            new Color(  0, 186,   0 ),
            new Color(  0, 192,   0 ),
            new Color(  0, 198,   0 ),
            new Color(  0, 204,   0 ),
            new Color(  0, 210,   0 ),
            new Color(  0, 216,   0 ),
            new Color(  0, 222,   0 ),
            new Color(  0, 228,   0 )
        };

        /// <summary>
        /// Robot marker colours are pure red shades stepping by 6, and a colour's position in the
        /// array is its bot index.
        /// </summary>
        private static readonly Color[] COL_ROBOTS = {
            new Color(  6,   0,   0 ),
            new Color( 12,   0,   0 ),
            new Color( 18,   0,   0 ),
            new Color( 24,   0,   0 ),
            new Color( 30,   0,   0 ),
            new Color( 36,   0,   0 ),
            new Color( 42,   0,   0 ),
            new Color( 48,   0,   0 ),
            new Color( 54,   0,   0 ),
            new Color( 60,   0,   0 ),
            new Color( 66,   0,   0 ),
            new Color( 72,   0,   0 ),
            new Color( 78,   0,   0 ),
            new Color( 84,   0,   0 ),
            new Color( 90,   0,   0 ),
            new Color( 96,   0,   0 ),
            new Color(102,   0,   0 ),
            new Color(108,   0,   0 ),
            new Color(114,   0,   0 ),
            new Color(120,   0,   0 ),
        };

        /// <summary>
        /// Each of the four plain water colours yields a one-tile sensor with its own animation and
        /// joins water_list.
        /// </summary>
        private static readonly Color COL_WATER = 
            new Color( 77, 109, 243 );
        private static readonly Color COL_WATER_PATH1 =
            new Color( 112, 154, 209 );
        private static readonly Color COL_WATER_PATH2 =
            new Color( 153, 217, 234 );
        private static readonly Color COL_WATER_PATH3 =
            new Color(   0, 183, 239 );

        public override void ObjectAdded(Cell cell, Color color) {

            // The water checks are separate ifs, so these cells still run through the player,
            // patrol, exit and robot checks below, none of which they match.
            if (color == COL_WATER) {
                int id = NewEntity();
                var bb = new BoundingBox2 (
                    Vector2.Zero, Vector2.One
                );

                var ani = Utils.make_water();

                TileWorld.CreateStaticEntity(
                    id, new Vector2(cell.X, cell.Y),
                    CollisionClass.Sensor, bb
                );

                AnimationSystem.CreateEntity(id, ani);

                water_list.Add(id);
            }

            if (color == COL_WATER_PATH1) {
                int id = NewEntity();
                var bb = new BoundingBox2 (
                    Vector2.Zero, Vector2.One
                );

                var ani = Utils.make_water_path1();

                TileWorld.CreateStaticEntity(
                    id, new Vector2(cell.X, cell.Y),
                    CollisionClass.Sensor, bb
                );

                AnimationSystem.CreateEntity(id, ani);

                water_list.Add(id);
            }

            if (color == COL_WATER_PATH2) {
                int id = NewEntity();
                var bb = new BoundingBox2 (
                    Vector2.Zero, Vector2.One
                );

                var ani = Utils.make_water_path2();

                TileWorld.CreateStaticEntity(
                    id, new Vector2(cell.X, cell.Y),
                    CollisionClass.Sensor, bb
                );

                AnimationSystem.CreateEntity(id, ani);

                water_list.Add(id);
            }

            if (color == COL_WATER_PATH3) {
                int id = NewEntity();
                var bb = new BoundingBox2 (
                    Vector2.Zero, Vector2.One
                );

                var ani = Utils.make_water_path3();

                TileWorld.CreateStaticEntity(
                    id, new Vector2(cell.X, cell.Y),
                    CollisionClass.Sensor, bb
                );

                AnimationSystem.CreateEntity(id, ani);

                water_list.Add(id);
            }

            if (color == COL_PLAYER) {
                player = Utils.MakePlayer(cell);
                PlayerSystem.Initialize(TileWorld, AnimationSystem, player);
                PlayerSystem.setAccel(0.3f);
            } else if (color.R == 0 && color.B == 0) {
                for (int i = 0; i < COL_PATROL.Length; i++) {
                    if (color == COL_PATROL[i]) {
                        // Worked example: COL_PATROL[5] gives pat_map[5] = 1 and pat_bound[1] = 4,
                        // so the cell fills slot 1 of cycle 1.
                        turtle_cycles[pat_map[i]][i - pat_bound[pat_map[i]]] =
                            new Vector2(cell.X, cell.Y);
                        pats_read ++;
                        // Each waypoint cell also becomes a water tile, so a player standing there
                        // is reset unless riding a bot.
                        int id = NewEntity();
                        var bb = new BoundingBox2 (
                            Vector2.Zero, Vector2.One
                        );

                        AnimationSequence ani;
                        switch (path_type[pat_map[i]]) {
                        case 0:
                            ani = Utils.make_water_path1();
                            break;
                        case 1:
                            ani = Utils.make_water_path2();
                            break;
                        case 2:
                            ani = Utils.make_water_path3();
                            break;
                        default:
                            ani = Utils.make_water();
                            break;
                        }

                        TileWorld.CreateStaticEntity(
                            id, new Vector2(cell.X, cell.Y),
                            CollisionClass.Sensor, bb
                        );

                        AnimationSystem.CreateEntity(id, ani);

                        water_list.Add(id);
                    }
                }
            }

            if (color == COL_EXIT) {
                Utils.MakeExit(cell);
            } else if (color.G == 0 && color.B == 0) {
                for (int i = 0; i < COL_ROBOTS.Length; i++) {
                    if (color == COL_ROBOTS[i]) {
                        int id = NewEntity();
                        var bb = new BoundingBox2 (
                            Vector2.Zero, Vector2.One
                        );
                        var aqua = Utils.make_an_aquabot();
                        // Unlike the static tiles, a bot is a moving entity, created with a
                        // starting velocity of (0, 5).
                        TileWorld.CreateEntity(
                            id, new Vector2(cell.X, cell.Y),
                            new Vector2(0f, 5f),
                            CollisionClass.Sensor, bb
                        );
                        AnimationSystem.CreateEntity(id,
                            aqua);
                        // The slot comes from the colour index, not from the order in which cells
                        // are read.
                        bot_list[i] = id;
                        bots_read ++;

                        // A second entity lays water under the bot's starting cell, with the
                        // animation of the cycle the bot follows.
                        int bg = NewEntity();
                        AnimationSequence ani;
                        switch (path_type[bot_pat_map[i]]) {
                        case 0:
                            ani = Utils.make_water_path1();
                            break;
                        case 1:
                            ani = Utils.make_water_path2();
                            break;
                        case 2:
                            ani = Utils.make_water_path3();
                            break;
                        default:
                            ani = Utils.make_water();
                            break;
                        }
                        TileWorld.CreateStaticEntity(
                            bg, new Vector2(cell.X, cell.Y),
                            CollisionClass.Sensor, bb
                        );

                        AnimationSystem.CreateEntity(bg, ani);

                        water_list.Add(bg);
                    }
                }
            }

            // Waits until all 20 bots and 38 waypoints are counted, because each Patrol needs a
            // bot id and a filled cycle, and cells can arrive in any order.
            if (bots_read == COL_ROBOTS.Length &&
                pats_read == COL_PATROL.Length) {

                for (int i = 0; i < COL_ROBOTS.Length; i++) {
                    var patrol = new Patrol(
                                bot_list[i],
                                turtle_cycles[bot_pat_map[i]],
                                bot_index_map[i], 5f );
                    Utils.AddPatrol(patrol);
                }
                // Zeroing the counts means another complete set of cells would build the patrols
                // again.
                bots_read = 0;
                pats_read = 0;
            }
        }
    }

}

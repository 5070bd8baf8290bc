/*
 * Per-level helper that owns the current dialog, cutscene, patrols and exit id. Update advances
 * and closes the dialog, updates every patrol, and finishes the level when the player's collision
 * list contains the exit. RenderOverlay draws the cutscene and then the dialog. The Make methods
 * create gameplay entities by taking an id from level and registering it with TileWorld and, for
 * player and robot, with AnimationSystem. The static make_ methods build AnimationSequence objects
 * from content textures.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Kumquat
{
    public class Utils
    {
        /// <summary>
        /// Null means no dialog is showing; Update and RenderOverlay skip it then.
        /// </summary>
        private DialogTextDisplay dialog;

        private Level level;
        /// <summary>
        /// Keyed by each Patrol's Ent, so one patrol per entity id.
        /// </summary>
        private Dictionary<int, Patrol> patrols;

        /// <summary>
        /// Returns the dictionary's live value collection, which reflects later AddPatrol calls.
        /// </summary>
        public IEnumerable<Patrol> getPatrols()
        {
            return patrols.Values;
        }

        /// <summary>
        /// Negative means no exit yet; MakeExit overwrites it, so only the latest exit finishes the
        /// level.
        /// </summary>
        private int exit;
        /// <summary>
        /// Set by startCutscene; stopCutscene quits it but leaves the reference set, so Update and
        /// RenderOverlay keep calling it.
        /// </summary>
        public CutScene cutscene { get; private set; }

        /// <summary>
        /// Null means the dialog closes on Space; otherwise it closes when this timer triggers.
        /// </summary>
        private Timer dialogTimer;
        
        public Utils(Level level_)
        {
            this.level = level_;
            this.dialog = null;
            this.patrols = new Dictionary<int, Patrol>();
            this.exit = -1;
        }

        /**
         * Starts showing dialog (NOT USE THIS)
         */
        public void StartDialogText(string text, string avatar)
        {
            
            // Replaces any current dialog and clears the timer, so only Space will close it.
            dialog = new DialogTextDisplay(text,avatar, "Default", 30, 450, 500, 125, 0.05f);
            dialogTimer = null;
        }

        /**
         * Starts showing dialog for X milliseconds (NOT USE THIS)
         */
        public void StartDialogText(string text, string avatar, float time)
        {
            dialog = new DialogTextDisplay(text, avatar, "Default", 30, 450, 500, 125, 0.05f);
            // Replaces any current dialog, so a new call restarts the countdown from zero.
            dialogTimer = new Timer(time, Timer.MILLISECONDS);
        }

        /**
         * Return current dialog being shown (NOT USE THIS)
         */
        public DialogTextDisplay getDialog()
        {
            return dialog;
        }

        /**
         * Stops showing dialog (NOT USE THIS)
         */
        public void StopDialogText()
        {
            dialog = null;
        }

        public enum DialogType
        {
            Timed,
            Triggered
        };
        
        /// <summary>
        /// Runs the cutscene first, then the dialog, the patrols and finally the exit check, once
        /// per call.
        /// </summary>
        public void Update(GameTime time)
        {

            if (cutscene != null)
            {
                cutscene.Update(time);
            }

            if (dialog != null)
            {
                dialog.update(time);
                // Space is read with IsKeyDown, so the dialog reacts to the key being held, not to
                // a fresh press.
                KeyboardState state = Keyboard.GetState();

                bool next = false;
                if (dialogTimer == null)
                {
                    if (state.IsKeyDown(Keys.Space))
                    {
                        next = true;
                    }
                }
                else
                {
                    dialogTimer.increment(time);
                    if (dialogTimer.hasTriggered())
                    {
                        next = true;
                    }
                }

                if (next)
                {
                    // Set on both Space and timer expiry, so whatever reads this flag sees a timed
                    // dialog closing the same way as a key press.
                    level.PlayerSystem.spacePressed = true;
                    // Closing a dialog also quits any running cutscene.
                    if (cutscene != null)
                    {
                        stopCutscene();
                    }
                    StopDialogText();
                }

                //speed text upon ENTER, unless the dialog has just closed
                if (dialog != null && state.IsKeyDown(Keys.Enter))
                {
                    dialog.setDisplayRate(0f);
                }
            }

            // Patrols keep updating while a dialog or cutscene is showing.
            foreach (Patrol p in patrols.Values)
            {
                p.Update(time, level.TileWorld);
            }

            // Works because ResolveCollision records Sensor pairs without separating them, so
            // standing on the exit leaves the pair in the player's list.
            if (exit >= 0)
            {
                int me = level.PlayerSystem.GetEnt();
                List<Collision> cols = level.TileWorld.QueryCollision(me);

                foreach (Collision c in cols)
                {
                    // Each Collision holds the two ids in either order, so the side that is not
                    // the player is taken.
                    int other = (c.Col1.Entity == me) ? c.Col2.Entity : c.Col1.Entity;

                    if (other == exit)
                    {
                        // The loop is not left early, so later entries are still scanned after the
                        // finish is set.
                        level.Running = LevelStatus.Finish;
                    }
                }
            }
        }

        public void Render(GameTime time)
        {

        }

        /// <summary>
        /// The cutscene is drawn first and the dialog second.
        /// </summary>
        public void RenderOverlay(GameTime time)
        {
            if (cutscene != null)
            {
                cutscene.Render(time);
            }
            if (dialog != null)
            {
                dialog.render(time);
            }
        }

        /// <summary>
        /// Moves the player's hit box at once; its cell buckets refresh on the next TileWorld
        /// update.
        /// </summary>
        public void MovePlayerTo(Vector2 location)
        {
            level.TileWorld.SetPosition(level.PlayerSystem.GetEnt(), location);
        }

        public void MovePlayerTo(Cell location)
        {
            // Cell (3, 4) becomes position (3, 4), and the hit box then sits at OrigBox offset by
            // that position.
            MovePlayerTo(new Vector2(location.X, location.Y));
        }

        /// <summary>
        /// Uses the player_sheet texture; Down, Up and Left each get a Default sprite, two Walking
        /// sprites and one Hitting sprite, and no Right entries are added.
        /// </summary>
        public static AnimationSequence make_a_manseq()
        {
            Texture2D orc = Game1.contentManager.Load<Texture2D>("player_sheet");
            AnimationSequence seq = new AnimationSequence(orc, 32);

            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 2));
            seq.AddSprite(Animation.Hitting, Direction.Down, new Cell(0, 3));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 0));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 2));
            seq.AddSprite(Animation.Hitting, Direction.Up, new Cell(1, 3));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 2));
            seq.AddSprite(Animation.Hitting, Direction.Left, new Cell(2, 3));

            return seq;
        }

        /// <summary>
        /// Same sheet as make_a_manseq, but Default reuses the first Walking sprite and there are
        /// no Hitting entries.
        /// </summary>
        public static AnimationSequence make_a_pewseq()
        {
            Texture2D orc = Game1.contentManager.Load<Texture2D>("player_sheet");
            AnimationSequence seq = new AnimationSequence(orc, 32);

            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 2));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 2));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 2));

            return seq;
        }

        /// <summary>
        /// Built from groundtiles; each direction's Walking list cycles through largely the same
        /// sprites, starting at a different point.
        /// </summary>
        public static AnimationSequence make_a_chairseq()
        {
            Texture2D tiles = Game1.contentManager.Load<Texture2D>("groundtiles");
            AnimationSequence seq = new AnimationSequence(tiles, 32);

            seq.AddSprite(Animation.Default, Direction.Down, new Cell(3, 0));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(3, 0));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(3, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(2, 4));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(2, 4));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(3, 0));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(3, 1));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 4));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 4));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(3, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(3, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(1, 1));

            return seq;
        }



        /// <summary>
        /// Generic one-sprite sequence: the same offset is registered as Default for Down, Left and
        /// Up, so every facing shows the same image.
        /// </summary>
        public static AnimationSequence make_static_seq(string texture, Cell offset)
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>(texture);
            AnimationSequence seq = new AnimationSequence(t, 32, false);
            seq.AddSprite(Animation.Default, Direction.Down, offset);
            seq.AddSprite(Animation.Default, Direction.Left, offset);
            seq.AddSprite(Animation.Default, Direction.Up, offset);

            return seq;
        }

        /// <summary>
        /// Matches the sequence TileWorld.Initialize builds for walls when debugRendering is set.
        /// </summary>
        public static AnimationSequence make_a_wallseq()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("concrete");
            AnimationSequence seq = new AnimationSequence(t, 320, false);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));

            return seq;
        }

        public static AnimationSequence make_a_purple()
        {
            // Same layout as make_a_wallseq, only the texture differs.
            Texture2D t = Game1.contentManager.Load<Texture2D>("purple");
            AnimationSequence seq = new AnimationSequence(t, 320, false);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));

            return seq;
        }

        /// <summary>
        /// make_a_card1 and make_a_card2 differ only in the sprite cell taken from cardHouse.
        /// </summary>
        public static AnimationSequence make_a_card1()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("cardHouse");
            AnimationSequence seq = new AnimationSequence(t, 32, false);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));

            return seq;
        }

        public static AnimationSequence make_a_card2()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("cardHouse");
            AnimationSequence seq = new AnimationSequence(t, 32, false);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(1, 0));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(1, 0));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 0));

            return seq;
        }
        /// <summary>
        /// Four Default entries per direction and no Walking entries, with an identical list for
        /// Down, Left and Up.
        /// </summary>
        public static AnimationSequence make_water()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("groundtiles");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(7, 2));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(7, 3));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(8, 2));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(8, 3));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(7, 2));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(7, 3));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(8, 2));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(8, 3));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(7, 2));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(7, 3));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(8, 2));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(8, 3));
            return seq;
        }

        /// <summary>
        /// Same pattern as make_water, with a different block of groundtiles sprites;
        /// make_water_path2 and make_water_path3 follow it too.
        /// </summary>
        public static AnimationSequence make_water_path1()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("groundtiles");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(13, 5));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(13, 6));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(14, 5));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(14, 6));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(13, 5));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(13, 6));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(14, 5));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(14, 6));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(13, 5));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(13, 6));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(14, 5));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(14, 6));
            return seq;
        }

        public static AnimationSequence make_water_path2()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("groundtiles");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 7));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 8));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(1, 7));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(1, 8));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 7));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 8));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(1, 7));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(1, 8));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 7));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 8));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 7));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 8));
            return seq;
        }

        public static AnimationSequence make_water_path3()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("groundtiles");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(2, 7));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(2, 8));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(3, 7));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(3, 8));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 7));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 8));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(3, 7));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(3, 8));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(2, 7));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(2, 8));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(3, 7));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(3, 8));
            return seq;
        }

        /// <summary>
        /// Same single-sprite layout as make_a_purple, but the sequence is built without the false
        /// argument.
        /// </summary>
        public static AnimationSequence make_a_lime()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("lime");
            AnimationSequence seq = new AnimationSequence(t, 320);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));

            return seq;
        }

        /// <summary>
        /// Hitting entries pass an extra Rectangle whose offsets differ per direction; Default and
        /// Walking follow the same per-direction layout as make_a_manseq.
        /// </summary>
        public static AnimationSequence make_a_robot()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("robot_sheet");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 2));
            seq.AddSprite(Animation.Hitting, Direction.Down, new Cell(3, 0), new Rectangle(0, 0, 32, 64));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 0));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 2));
            seq.AddSprite(Animation.Hitting, Direction.Up, new Cell(4, 0), new Rectangle(0, -32, 32, 64));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 2));
            seq.AddSprite(Animation.Hitting, Direction.Left, new Cell(3, 2), new Rectangle(-32, 0, 64, 32));

            return seq;
        }

        /// <summary>
        /// Identical to make_a_robot except for the texture.
        /// </summary>
        public static AnimationSequence make_a_purple_robot()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("robot_sheet_purple");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 2));
            seq.AddSprite(Animation.Hitting, Direction.Down, new Cell(3, 0), new Rectangle(0, 0, 32, 64));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 0));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 2));
            seq.AddSprite(Animation.Hitting, Direction.Up, new Cell(4, 0), new Rectangle(0, -32, 32, 64));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 2));
            seq.AddSprite(Animation.Hitting, Direction.Left, new Cell(3, 2), new Rectangle(-32, 0, 64, 32));

            return seq;
        }
        /// <summary>
        /// Built from AquaBot; Default repeats the first Walking sprite of each direction, and
        /// there are no Hitting entries.
        /// </summary>
        public static AnimationSequence make_an_aquabot()
        {
            Texture2D t = Game1.contentManager.Load<Texture2D>("AquaBot");
            AnimationSequence seq = new AnimationSequence(t, 32);
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 2));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 2));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(1, 2));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(1, 0));

            return seq;
        }

        /// <summary>
        /// The exit is a dynamic Sensor with zero velocity and a 1x1 box at the cell, so overlaps
        /// with it are recorded but never pushed apart, which is what Update's exit check relies
        /// on.
        /// </summary>
        public int MakeExit(Cell c)
        {
            exit = level.NewEntity();
            Texture2D wall = Game1.contentManager.Load<Texture2D>("purple");
            AnimationSequence seq = new AnimationSequence(wall, 32);
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            seq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));

            level.TileWorld.CreateEntity(exit, new Vector2(c.X, c.Y), Vector2.Zero, CollisionClass.Sensor,
                new BoundingBox2(new Vector2(0, 0), new Vector2(1, 1)));

            return exit;
        }

        /// <summary>
        /// Hitting gets two entries per direction, each with its own Rectangle. The collision box
        /// covers only part of the tile: at cell (2, 5) it spans (2.15, 5.55)-(2.85, 5.85). As
        /// Pushable, the player is the one moved out of Unpushable bodies such as robots.
        /// </summary>
        public int MakePlayer(Cell c)
        {
            int me = level.NewEntity();
            Texture2D orc = Game1.contentManager.Load<Texture2D>("protagonist_tilemap");
            level.PlayerSystem.Initialize(level.TileWorld, level.AnimationSystem, me);
            AnimationSequence seq = new AnimationSequence(orc, 32);

            seq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 1));
            seq.AddSprite(Animation.Walking, Direction.Down, new Cell(0, 2));
            seq.AddSprite(Animation.Hitting, Direction.Down, new Cell(4, 0), new Rectangle(0, -32, 32, 64));
            seq.AddSprite(Animation.Hitting, Direction.Down, new Cell(4, 2), new Rectangle(0, 0, 32, 64));

            seq.AddSprite(Animation.Default, Direction.Up, new Cell(1, 0));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 1));
            seq.AddSprite(Animation.Walking, Direction.Up, new Cell(1, 2));
            seq.AddSprite(Animation.Hitting, Direction.Up, new Cell(3, 0), new Rectangle(0, -32, 32, 64));
            seq.AddSprite(Animation.Hitting, Direction.Up, new Cell(3, 2), new Rectangle(0, -32, 32, 64));

            seq.AddSprite(Animation.Default, Direction.Left, new Cell(2, 0));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 1));
            seq.AddSprite(Animation.Walking, Direction.Left, new Cell(2, 2));
            seq.AddSprite(Animation.Hitting, Direction.Left, new Cell(5, 0), new Rectangle(-32, -32, 64, 64));
            seq.AddSprite(Animation.Hitting, Direction.Left, new Cell(5, 2), new Rectangle(-32, 0, 64, 64));

            level.TileWorld.CreateEntity(me, new Vector2(c.X, c.Y), new Vector2(0, 0), CollisionClass.Pushable,
                new BoundingBox2(new Vector2(0.15f, 0.55f), new Vector2(0.85f, 0.85f)));

            level.AnimationSystem.CreateEntity(me, seq, Animation.Default, Direction.Up);

            return me;
        }

        public int AddCommonObject(Cell cell, Color color)
        {
            // Colors are compared exactly: red makes the exit, lime makes the player, and any
            // other color creates nothing and returns -1.
            if (color == Color.Red)
            {
                return MakeExit(cell);
            }
            else if (color == Color.Lime)
            {
                return MakePlayer(cell);
            }

            return -1;
        }

        /// <summary>
        /// Unpushable with box (0.15, 0.15)-(0.85, 0.85), so a Pushable player overlapping it is
        /// moved, never the robot.
        /// </summary>
        public int MakeRobot(Cell cell)
        {
            int me = level.NewEntity();

            level.TileWorld.CreateEntity(me, new Vector2(cell.X, cell.Y), new Vector2(0, 0), CollisionClass.Unpushable,
                new BoundingBox2(new Vector2(0.15f, 0.15f), new Vector2(0.85f, 0.85f)));

            AnimationSequence seq = make_a_robot();

            level.AnimationSystem.CreateEntity(me, seq, Animation.Default, Direction.Up);
            return me;
        }

        public IEnumerable<int> GetWhacks()
        {
            return level.PlayerSystem.GetWhackedEnts();
        }

        public void AddPatrol(Patrol pat)
        {
            // Dictionary.Add throws if a patrol for the same Ent is already registered.
            patrols.Add(pat.Ent, pat);
        }

        /// <summary>
        /// Does not quit a cutscene already running before replacing it.
        /// </summary>
        public void startCutscene(CutScene c)
        {
            cutscene = c;
            cutscene.start();
        }
        public void stopCutscene()
        {
            if (cutscene != null)
            {
                cutscene.quit();
            }
        }


    }
}

/*
 * Builds and runs a tile level with laser robots, checkpoints, shovable items and a scripted
 * conversation. ObjectAdded turns each colored cell of the level image into an entity and records
 * it in the lists and maps that Update and Render read. Each running Update advances the dialog
 * one line per second, toggles the pulse lasers, traces every active beam with
 * getLaserIntersections, sends the player back to lastCheckpoint if a beam reaches them and moves
 * the respawn point forward on checkpoint contact. Render draws the beams from the endpoints
 * Update cached and moves whacked items to their paired cells.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace Kumquat.Levels
{
    public class LaserLevel : Level
    {
        /// <summary>
        /// Maps each checkpoint entity to its index in COL_CHECKPOINT; several cells of one color
        /// give several entities sharing that index.
        /// </summary>
        private IDictionary<int, int> checkpoints = new Dictionary<int, int>();
        private int player;
        private int exit;
        /// <summary>
        /// Where the player is sent when a beam reaches them; starts at the player's spawn cell and
        /// moves to each newly reached checkpoint.
        /// </summary>
        private Vector2 lastCheckpoint;
        /// <summary>
        /// One past the highest checkpoint index touched so far; 0 means none yet.
        /// </summary>
        private int checkpointNum;
        /// <summary>
        /// Checkpoint colors in order: a cell matching entry i becomes checkpoint i.
        /// </summary>
        private static readonly Color[] COL_CHECKPOINT = {new Color(0,128,0), new Color(128, 0, 0),
        new Color(128,0,255), new Color(255,128,0), new Color(0,128,225)};
        private string[] dialogs = { "Grad Student: MY ROBOTZ GOT SUM FREAKING LAZERS",
                                         "Dave:\n Yeah, and they really hurt.", 
                                         "Grad Student:\n IMA FIRE MY LAZERS", 
                                         "Dave:\n...\nYou're really not that bright are you?",
                                         "Grad Student:\n MAH NAME IS DAVE!!!!!", 
                                         "Dave:\n...\nI'm leaving now."};
        /// <summary>
        /// Index into dialogs of the line currently shown.
        /// </summary>
        private int currentDialog;
        private int grad;

        /// <summary>
        /// Gap between dialog lines, and also the wait before the conversation is closed.
        /// </summary>
        private Timer nextDialog = new Timer(1000, Timer.MILLISECONDS);

        private System.Random generator = new System.Random();

        private Color laserRobotc = new Color(0, 0, 255); //a blue cell is a pulse laser robot
        private Color continuousLaserRobotc = new Color(0, 255, 255); //a cyan cell is a continuous laser robot
        private Color shovablec = new Color(128, 0, 128); //a purple cell is an item that can be shoved
        private Color shovePosc = new Color(255, 255, 0); //a yellow cell is a cell an item will be shoved to.
        private Color gradColor = new Color(64, 128, 0); //a greenish cell is a grad student

        private List<int> pulseLasers = new List<int>();
        private List<int> continuousLasers = new List<int>();
        private List<int> shovables = new List<int>();
        /// <summary>
        /// Targets for shoving, matched by position to shovables: the nth item goes to the nth
        /// yellow cell, in the order ObjectAdded met them.
        /// </summary>
        private List<Cell> shovepositions = new List<Cell>();
        /// <summary>
        /// Flipped each time pulseTimer fires, so pulse beams are on for one second and off for the
        /// next.
        /// </summary>
        private bool pulseLasersOn = false;
        private Timer pulseTimer = new Timer(1, Timer.SECONDS);
        /// <summary>
        /// Per laser, the four cells where its beam stopped, refreshed by updateLasers and read by
        /// Render; a pulse laser's entry only changes while pulses are on.
        /// </summary>
        private Dictionary<int, Cell[]> endPoints = new Dictionary<int, Cell[]>();
        /// <summary>
        /// Set on every running Update and also read by Render, which skips it while it is still
        /// null.
        /// </summary>
        private IEnumerable<int> whackedEnts;

        /// <summary>
        /// Walks from the laser's cell in +X, +Y, -X and -Y, stopping at an invalid cell, a wall,
        /// or the first cell holding another entity or more than one. Returns every entity other
        /// than the laser in the visited cells and fills endpoints with the four stop cells.
        /// Example: laser at (3,5), player at (5,5), nothing else in the row: the +X walk visits 3,
        /// 4 and 5 and breaks at 5, so endpoints[0] is (5,5) and the player is returned. A laser in
        /// neither list gets an empty result and unset endpoints.
        /// </summary>
        private List<int> getLaserIntersections(int laser, out Cell[] endpoints)
        {
            List<Cell> cellsInIntersection = new List<Cell>();
            int x, y; //start position of laser
            endpoints = new Cell[4];
            if (pulseLasers.Contains(laser) || continuousLasers.Contains(laser)) //gets the endpoints FOR ALL LASERS
            {
                //right
                x = (int)TileWorld.GetPosition(laser).X;
                y = (int)TileWorld.GetPosition(laser).Y;

                // The +X walk starts on the laser's own cell, so that cell is visited once; the
                // other three start a step away. A cell holding the laser plus another entity
                // stops this walk at once.
                for (; (TileWorld.isValidCell(x, y)) && (!TileWorld.isWall(x, y)); x++)
                {
                    cellsInIntersection.Add(new Cell(x, y));

                    var ents = TileWorld.GetDynamicEntitiesIn(new Cell(x, y));

                    if (ents.Count > 1 || (!ents.Contains(laser) && ents.Count > 0)) //if the cell has an entity that is not the laser, or has more than 1 entity.
                        break;
                }
                // A blocking entity's cell is both visited and the endpoint; a wall or invalid
                // cell becomes the endpoint without being visited.
                endpoints[0] = new Cell(x, y);

                //up
                x = (int)TileWorld.GetPosition(laser).X;
                y = (int)TileWorld.GetPosition(laser).Y + 1;


                for (; (TileWorld.isValidCell(x, y)) && (!TileWorld.isWall(x, y)); y++)
                {
                    cellsInIntersection.Add(new Cell(x, y));

                    var ents = TileWorld.GetDynamicEntitiesIn(new Cell(x, y));

                    if (ents.Count > 1 || (!ents.Contains(laser) && ents.Count > 0)) //if the cell has an entity that is not the laser, or has more than 1 entity.
                        break;
                }
                endpoints[1] = new Cell(x, y);

                //left
                x = (int)TileWorld.GetPosition(laser).X - 1;
                y = (int)TileWorld.GetPosition(laser).Y;


                for (; (TileWorld.isValidCell(x, y)) && (!TileWorld.isWall(x, y)); x--)
                {
                    cellsInIntersection.Add(new Cell(x, y));

                    var ents = TileWorld.GetDynamicEntitiesIn(new Cell(x, y));

                    if (ents.Count > 1 || (!ents.Contains(laser) && ents.Count > 0)) //if the cell has an entity that is not the laser, or has more than 1 entity.
                        break;
                }
                endpoints[2] = new Cell(x, y);

                //down
                x = (int)TileWorld.GetPosition(laser).X;
                y = (int)TileWorld.GetPosition(laser).Y - 1;


                for (; (TileWorld.isValidCell(x, y)) && (!TileWorld.isWall(x, y)); y--)
                {
                    cellsInIntersection.Add(new Cell(x, y));

                    var ents = TileWorld.GetDynamicEntitiesIn(new Cell(x, y));

                    if (ents.Count > 1 || (!ents.Contains(laser) && ents.Count > 0)) //if the cell has an entity that is not the laser, or has more than 1 entity.
                        break;
                }
                endpoints[3] = new Cell(x, y);
            }

            // The blocking entity is included here, which is how a player standing in a beam is
            // hit.
            List<int> intEnts = new List<int>();
            foreach (Cell c in cellsInIntersection) //add all entities in every cell to this list
            {
                IEnumerable<int> entities = TileWorld.GetDynamicEntitiesIn(c);
                foreach (int ent in entities)
                {
                    if(ent != laser)
                        intEnts.Add(ent);
                }
            }
            return intEnts;
        }

        /// <summary>
        /// Draws one flickering beam: a colored line with alpha lowered by 0 to 199 and width 1 to
        /// 10, then a white line with alpha 50 to 204 and width 1 to 5, all picked anew on each
        /// call.
        /// </summary>
        public void drawLaser(Vector2 startPos, Vector2 endPos, Color c, GameTime delta)
        {
            Color y = new Color(c.R, c.G, c.B, (byte)(c.A - generator.Next(200)));
            SimpleGraphics.drawLine(startPos, endPos, y, 1+generator.Next(10));
            SimpleGraphics.drawLine(startPos, endPos, new Color(255, 255, 255, 50 + generator.Next(155)), 1+ generator.Next(5));
        }

        /// <summary>
        /// Flips the pulse phase when its timer fires, then traces every active beam, caches its
        /// endpoints for Render and returns the player to lastCheckpoint if any beam reaches them.
        /// Continuous lasers are traced on every call, pulse lasers only in their on phase.
        /// </summary>
        private void updateLasers(GameTime delta)
        {
            pulseTimer.increment(delta);
            if (pulseTimer.hasTriggered())
            {
                pulseTimer.reset();
                pulseLasersOn = !pulseLasersOn;
            }
            if(pulseLasersOn)
                foreach (int pLaser in pulseLasers)
                {
                    Cell[] endpoints;
                    List<int> intEnts = getLaserIntersections(pLaser, out endpoints);
                    if (!endPoints.ContainsKey(pLaser))
                        endPoints.Add(pLaser, endpoints);
                    else
                        endPoints[pLaser] = endpoints;
                    if (intEnts.Contains(player))
                    {
                        TileWorld.SetPosition(player, lastCheckpoint);
                    }
                }

            foreach (int cLaser in continuousLasers)
            {
                Cell[] endpoints;
                List<int> intEnts = getLaserIntersections(cLaser, out endpoints);
                if (!endPoints.ContainsKey(cLaser))
                    endPoints.Add(cLaser, endpoints);
                else
                    endPoints[cLaser] = endpoints;
                if (intEnts.Contains(player))
                {
                    TileWorld.SetPosition(player, lastCheckpoint);
                }
            }
        }

        /// <summary>
        /// Only the checkpoint counter is reset here; lastCheckpoint is set by ObjectAdded when the
        /// player is placed.
        /// </summary>
        public override void Initialize()
        {
            checkpointNum = 0;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // Dialog, lasers, checkpoints and whacks are all handled only while the level status
            // is Continue.
            if (Running == LevelStatus.Continue)
            {
                whackedEnts = PlayerSystem.GetWhackedEnts();
                
                if (Utils.cutscene.isDone && Utils.getDialog() != null && Utils.getDialog().isDone && currentDialog < ((dialogs.Length) - 1))
                {
                    if (nextDialog.hasTriggered())
                    {
                        currentDialog++;
                        if (currentDialog == 0 || currentDialog == 2 || currentDialog == 4)
                        {
                            Utils.StartDialogText(dialogs[currentDialog], "Avatars/gradstudent");
                        }
                        else
                        {
                            Utils.StartDialogText(dialogs[currentDialog], "Avatars/dave");
                        }
                        nextDialog.reset();
                    }
                    else
                    {
                        nextDialog.increment(time);
                    }
                }
                else if (Utils.getDialog() == null || (Utils.getDialog().isDone && Utils.cutscene.isDone)) //ok stop dialogging and start playing the level.
                {
                    if (nextDialog.hasTriggered() || Keyboard.GetState().IsKeyDown(Keys.Enter))
                    {
                        currentDialog = 0;
                        Utils.StopDialogText();
                    }
                    else
                        nextDialog.increment(time);
                }

                updateLasers(time);

                // Checkpoint entities are sensors placed by ObjectAdded; any collision partner
                // found in checkpoints counts as touching that checkpoint.
                foreach (Collision c in TileWorld.QueryCollision(player))
                {
                    // Whichever side of the collision is not the player.
                    int other = c.Col1.Entity != player ? c.Col1.Entity : c.Col2.Entity;

                    int chkpnt;

                    if (checkpoints.TryGetValue(other, out chkpnt))
                    {
                        // Contact with a checkpoint whose index is at least checkpointNum sets
                        // checkpointNum one past it and moves the respawn point there. Standing on
                        // index 2 from the start takes it to 3, after which checkpoints 0 to 2 no
                        // longer move the respawn point.
                        if (checkpointNum <= chkpnt)
                        {
                            checkpointNum = chkpnt + 1;
                            lastCheckpoint = TileWorld.GetPosition(other);
                        }
                    }
                }
                // Whacking the grad starts the current line again, with its speaker's avatar, on
                // every frame the grad is in the whacked set; the next line waits its full second
                // after it.
                if (whackedEnts.Contains(grad))
                {
                    Utils.StartDialogText(dialogs[currentDialog], currentDialog % 2 == 0 ? "Avatars/gradstudent" : "Avatars/dave");
                    nextDialog.reset();
                }
            }
        }

        public override void Render(GameTime time)
        {
            base.Render(time);

            // Beams run from the laser's cell center to each of its four endpoint centers, in
            // pixels: tile (x, y) maps to ((x + 0.5) * 32, (y + 1.5) * 32), the same offset for
            // both ends. Pulse beams are cyan and drawn only in their on phase; continuous beams
            // are red.
            if(pulseLasersOn)
                foreach (int ent in pulseLasers)
                {
                    if (endPoints.ContainsKey(ent))
                        for (int i = 0; i < endPoints[ent].Count(); i++)
                        {
                            drawLaser((TileWorld.GetPosition(ent) + new Vector2(0.5f, 1.5f)) * 32f,
                                  new Vector2(endPoints[ent].ElementAt(i).X + 0.5f, endPoints[ent].ElementAt(i).Y + 1.5f) * 32f, Color.Cyan, time);
                        }
                }

            foreach (int ent in continuousLasers)
            {
                if (endPoints.ContainsKey(ent))
                    for (int i = 0; i < endPoints[ent].Count(); i++)
                    {
                        drawLaser((TileWorld.GetPosition(ent) + new Vector2(0.5f, 1.5f)) * 32f,
                              new Vector2(endPoints[ent].ElementAt(i).X + 0.5f, endPoints[ent].ElementAt(i).Y + 1.5f) * 32f, Color.Red, time);
                    }
            }

            // Each whacked item that is a shovable jumps to the shove cell at its own index; this
            // uses the whacked set from the last Update.
            if (whackedEnts != null)
            {
                foreach (var ent in whackedEnts)
                {
                    if (shovables.Contains(ent))
                    {
                        Cell shoveTo = shovepositions.ElementAt(shovables.IndexOf(ent));
                        TileWorld.SetPosition(ent, new Vector2(shoveTo.X, shoveTo.Y));
                    }
                }
            }
        }

        /// <summary>
        /// Pulse laser: an unpushable one-tile animated entity, registered in pulseLasers so
        /// updateLasers traces it only in the on phase.
        /// </summary>
        private void makePulseLaser(Cell c)
        {
            int ent = NewEntity();
            AnimationSequence sequence = Utils.make_a_purple();
            TileWorld.CreateEntity(ent, new Vector2(c.X, c.Y), Vector2.Zero,
                CollisionClass.Unpushable, new BoundingBox2(Vector2.Zero, Vector2.One));
            AnimationSystem.CreateEntity(ent, sequence, Animation.Default, Direction.Left);
            pulseLasers.Add(ent);
        }

        /// <summary>
        /// The grad student has a position and collision box but no animation; Update watches the
        /// whacked set for it.
        /// </summary>
        private void makeGrad(Cell c)
        {
            grad = NewEntity();
            TileWorld.CreateEntity(grad, new Vector2(c.X, c.Y), Vector2.Zero, CollisionClass.Unpushable, new BoundingBox2(new Vector2(0f, 0f), new Vector2(1f, 1f)));
        }

        /// <summary>
        /// Same as a pulse laser but with its own animation and registered in continuousLasers, so
        /// it is traced every Update.
        /// </summary>
        private void makeContinuousLaser(Cell c)
        {
            int ent = NewEntity();
            AnimationSequence sequence = Utils.make_a_pewseq();
            TileWorld.CreateEntity(ent, new Vector2(c.X, c.Y), Vector2.Zero,
                CollisionClass.Unpushable, new BoundingBox2(Vector2.Zero, Vector2.One));
            AnimationSystem.CreateEntity(ent, sequence, Animation.Default, Direction.Left);
            continuousLasers.Add(ent);
        }

        /// <summary>
        /// Items are unpushable, so they only move when whacked, through the shove lists.
        /// </summary>
        private void makeShovable(Cell c)
        {
            int ent = NewEntity();
            AnimationSequence sequence = Utils.make_a_lime();
            TileWorld.CreateEntity(ent, new Vector2(c.X, c.Y), Vector2.Zero,
                CollisionClass.Unpushable, new BoundingBox2(Vector2.Zero, Vector2.One));
            AnimationSystem.CreateEntity(ent, sequence, Animation.Default, Direction.Left);
            shovables.Add(ent);
        }

        /// <summary>
        /// Shove targets are plain cells; no entity is created for them.
        /// </summary>
        private void makeShovePosition(Cell c)
        {
            shovepositions.Add(c);
        }

        /// <summary>
        /// Called for each colored cell of the level; alpha is forced to 255 first so a pixel
        /// matches the opaque constants whatever its transparency.
        /// </summary>
        public override void ObjectAdded(Cell cell, Color color)
        {
            color.A = 255;

            // Black and white cells create nothing and also skip the checkpoint loop below.
            if        (color == Color.Black || color == Color.White)
            {
                return;
            } else if (color == Color.Lime) //player
            {
                player = Utils.AddCommonObject(cell, color);
                lastCheckpoint = new Vector2(cell.X, cell.Y);
            } else if (color == Color.Red)  //exit
            {
                exit = Utils.AddCommonObject(cell, color);
            } else if (color == laserRobotc) //a laser!!!
            {
                makePulseLaser(cell);
            } else if (color == continuousLaserRobotc) //a laser!!!
            {
                makeContinuousLaser(cell);
            } else if (color == shovePosc)
            {
                makeShovePosition(cell);
            } else if (color == shovablec)
            {
                makeShovable(cell);
            } else if (color.Equals(gradColor))
            {
                makeGrad(cell);
            } else if (color != Color.Black && color != Color.White)
            {
                System.Console.Out.WriteLine("Unrecognized color " + color + " in laser level.");
            }

            // Checkpoint colors are checked apart from the chain above; a match creates a Sensor
            // entity recorded with index i.
            for(int i = 0; i < COL_CHECKPOINT.Length; i++)
            {
                if(color == COL_CHECKPOINT[i])
                {
                    int checkpoint = NewEntity();
                    BoundingBox2 boundingBox = new BoundingBox2(Vector2.Zero, Vector2.One);
                    TileWorld.CreateEntity(checkpoint, new Vector2(cell.X, cell.Y), Vector2.Zero, CollisionClass.Sensor, boundingBox);
                    checkpoints.Add(checkpoint, i);
                }
            }
        }
    }
}

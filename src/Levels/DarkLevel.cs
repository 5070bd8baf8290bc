/*
 * Runs a level whose map colors place a player, an exit, a grad student and a robot, and whose
 * lights toggle on a timer. Update starts the music once and ends the level when the player
 * collides with the exit. It also steps through a four-line conversation after the cutscene and
 * reacts to the player's whacks: hitting the grad student repeats the current line, and hitting
 * the robot makes the lights toggle almost at once. While dark, Render draws only the animation
 * system, where just self-illuminating entities appear, under a translucent black overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Kumquat.Levels
{
    public class DarkLevel : Level
    {

        /// <summary>
        /// The gap between conversation lines, and the wait before the conversation rewinds after
        /// the last one.
        /// </summary>
        private Timer nextDialog = new Timer(1000f, Timer.MILLISECONDS);
        private int currentDialog;
        private bool hasMusicStarted=false;
        private Song backgroundmusic;
        private SoundEffect lightSound;
        private Timer lightsTimer;


        private string dialog1 = "Grad Student:\n One day, I was in a terrible accident.\n Ever since then, my mom has said I should hide in the shadows...\n So I made this robot to turn off the lights.";
        private string dialog2 = "Dave:\n Wow, that's really nice........\nSo what's your name?";
        private string dialog3 = "Grad Student:\n It's Dave.";
        private string dialog4 = "Dave:\n...\nDamn it!";
        /// <summary>
        /// Filled in Initialize. Even indices are the grad student's lines and odd ones are Dave's.
        /// </summary>
        private string[] dialogs = new string[4];

        public override void Initialize()
        {
            base.Initialize();

            // The lights toggle every 15 seconds unless the robot is hit.
            lightsTimer = new Timer(15.0f, Timer.SECONDS);

            dialogs[0] = dialog1;
            dialogs[1] = dialog2;
            dialogs[2] = dialog3;
            dialogs[3] = dialog4;
            currentDialog = 0;

            backgroundmusic = Game1.contentManager.Load<Song>("puzzlerobot");
            lightSound = Game1.contentManager.Load<SoundEffect>("SFX/lightoff");
        }
        

        /// <summary>
        /// The level's own copy of the light state. It is flipped together with the animation
        /// system's flag so Render knows which path to take.
        /// </summary>
        bool lightsOn=true;
        public override void Update(GameTime time)
        {
            base.Update(time);

            if (!hasMusicStarted)
            {
                MediaPlayer.Play(backgroundmusic);
                MediaPlayer.Volume = .33f;
                MediaPlayer.IsRepeating = true;
            }

            // Set after the first Update, so Play runs once per level instance.
            hasMusicStarted = true;

            List<Collision> collisions = TileWorld.QueryCollision(player);
            foreach (Collision col in collisions)
            {
                
                // Takes whichever side of the collision is not the player.
                int id = (col.Col1.Entity != player)? col.Col1.Entity : col.Col2.Entity;
                if (id == exit)
                {
                    Running = LevelStatus.Finish;
                    // Returns before dialog, whacks and lights are processed this frame.
                    return;
                }
            }

            // Advances while the cutscene is over, the shown line has finished and lines remain.
            // With four lines, indices 1 to 3 are reached this way, one second apart.
            if(Utils.cutscene.isDone && Utils.getDialog()!=null && Utils.getDialog().isDone && currentDialog < dialogs.Length-1)
            {
                if(nextDialog.hasTriggered())
                {
                    currentDialog++;
                    // After the increment the index is 1 to 3, so 2 picks the grad student and 1
                    // or 3 picks Dave.
                    if(currentDialog == 0 || currentDialog == 2)
                        Utils.StartDialogText(dialogs[currentDialog], "Avatars/gradstudent");
                    else
                        Utils.StartDialogText(dialogs[currentDialog], "Avatars/dave");
                        
                    nextDialog.reset();
                }
                else
                    nextDialog.increment(time);
            }
            else if(Utils.getDialog() == null || (Utils.getDialog().isDone && Utils.cutscene.isDone))
            {
                // Once the last line is done, or no dialog is open, a one-second wait or the Enter
                // key rewinds to the first line and closes the text.
                if(nextDialog.hasTriggered() || Keyboard.GetState().IsKeyDown(Keys.Enter))
                {
                    currentDialog = 0;
                    Utils.StopDialogText();
                }
                else
                    nextDialog.increment(time);
            }
           

      
            IEnumerable<int> whacks = Utils.GetWhacks();
            if (whacks != null)
            {
                if (whacks.Contains(grad))
                {
                    // Hitting the grad student shows the line at the current index, which is the
                    // first line after a rewind, with its speaker's avatar; the next line waits its
                    // full second after it.
                    Utils.StartDialogText(dialogs[currentDialog], currentDialog % 2 == 0 ? "Avatars/gradstudent" : "Avatars/dave");
                    nextDialog.reset();
                }

                if (whacks.Contains(robot))
                {
                        // The trigger time is in seconds, as set up in Initialize, so the next
                        // toggle comes about 0.05 seconds later.
                        lightsTimer.triggerTime = 0.05f;
                }
            }

            lightsTimer.increment(time);

            if (lightsTimer.hasTriggered())
            {
                // Both light flags flip here, keeping the animation system and the level's own
                // copy in step as long as they started equal.
                AnimationSystem.toggleLights();
                lightsTimer.reset();
                // Played with volume modifier 10 at the robot's position, so the click is loud
                // near the robot and fades with distance.
                SoundSystem.PlaySFX(lightSound, 10f, TileWorld.GetPosition(robot));
                lightsOn = !lightsOn;
            }
        }

        public override void Render(GameTime time)
        {
            if (lightsOn)
                base.Render(time);
            else
                AnimationSystem.Render(time);

            // Dark overlay of alpha 200 is drawn 1000 pixels each way around the camera position.
            if(!lightsOn)
                SimpleGraphics.fillRect(new Rectangle(-1000+(int)Game1.camera.pos.X, -1000+(int)Game1.camera.pos.Y, 2000, 2000), new Color(0,0,0,200));
        }

        /// <summary>
        /// Map pixel colors for each entity. Color(r, g, b) has alpha 255, and Equals compares
        /// alpha too.
        /// </summary>
        private Color robotColor = new Color(0, 255, 255);
        private Color gradColor = new Color(255, 128, 0);
        private Color playerColor = new Color(0, 255, 0);
        private Color exitColor = new Color(255, 0, 0);
       
        private void makePlayer(Cell c)
        {
            player = Utils.MakePlayer(c);
        }

        private void makeGrad(Cell c)
        {
            grad = NewEntity();
            // A 1-by-1 tile unpushable body at the cell; no animation entry is created here.
            TileWorld.CreateEntity(grad, new Vector2(c.X, c.Y), Vector2.Zero, CollisionClass.Unpushable, new BoundingBox2(new Vector2(0,0), new Vector2(1,1)));
        }
        private void makeExit(Cell c)
        {
            exit = Utils.MakeExit(c);
        }
        private void makeRobot(Cell c) 
        {
            robot = NewEntity();
            Utils.make_a_manseq();
            // Gets the same 1-by-1 unpushable box as the grad student.
            TileWorld.CreateEntity(robot, new Vector2(c.X, c.Y), Vector2.Zero, CollisionClass.Unpushable, new BoundingBox2(new Vector2(0, 0), new Vector2(1, 1)));
        }

        private int robot;
        private int grad;
        private int player;
        private int exit;
        /// <summary>
        /// Called for each colored map cell. An unknown color is logged and skipped.
        /// </summary>
        public override void ObjectAdded(Cell cell, Color color)
        {
            if (color.Equals(robotColor))
            {
                makeRobot(cell);
            }
            else if (color.Equals(gradColor))
            {
                makeGrad(cell);
            }
            else if (color.Equals(playerColor))
            {
                makePlayer(cell);
            }
            else if (color.Equals(exitColor))
            {
                makeExit(cell);
            }
            // ignore black and white squares
            else if (!color.Equals(Color.Black) && !color.Equals(Color.White))
            {
                Console.Out.WriteLine("Unrecognized color in dark map " + color);
            }
        }
    }
}

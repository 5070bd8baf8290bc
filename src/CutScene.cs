/*
 * Plays a slideshow of images, each paired with a dialog line and avatar, over looping music.
 * start shows the first image and line. Update then waits for the dialog to finish, lets a
 * two-second timer run, and moves to the next scene. Running past the last image ends the cutscene
 * and stops the music. images and dialogData are parallel lists indexed by CurrentScene, and each
 * dialog entry holds the text then the avatar, as makeDialogData builds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Kumquat
{
    public class CutScene
    {
        private Texture2D currentImage;
        private List<String> images;
        private Utils util;
        private List<String[]> dialogData;
        private Timer sceneTimer;

        public int CurrentScene { get; set; }
        public Song BackgroundMusic { get; private set; }
        public bool isDone { get; private set; }
        public bool hasStarted { get; private set; }

        public void start()
        {
            hasStarted = true;
            CurrentScene = 0;
            currentImage = Game1.contentManager.Load<Texture2D>(images[0]);
            util.StartDialogText(dialogData[0][0], dialogData[0][1]);
            
            // On level 1 the music is not started here, though IsRepeating is still set.
            if(Game1.currentLevel != 1)
                MediaPlayer.Play(BackgroundMusic);
            
            MediaPlayer.IsRepeating = true; 
        }

        public void quit()
        {
            isDone = true;
            MediaPlayer.Stop();
        }

        public CutScene(List<String> images, List<String[]> dialogData, Utils util, String backgroundMusic)
        {
            this.images = images;
            this.dialogData = dialogData;
            this.util = util;
            sceneTimer = new Timer(2.0f, Timer.SECONDS);
            CurrentScene = 0;
            BackgroundMusic = Game1.contentManager.Load<Song>(backgroundMusic);
        }

        public void incrementScene()
        {
            CurrentScene += 1;
            // With three images, the third advance makes CurrentScene 3 and ends the cutscene
            // instead of loading another image.
            if (CurrentScene >= images.Count)
            {
                quit();
                util.StopDialogText();
            }
            else
            {
                currentImage = Game1.contentManager.Load<Texture2D>(images[CurrentScene]);
                util.StopDialogText();
                util.StartDialogText(dialogData[CurrentScene][0], dialogData[CurrentScene][1]);
        
                // Each scene gets a full two seconds after its dialog ends.
                sceneTimer.reset();
            }
        }

        public void Update(GameTime delta)
        {
            if (hasStarted && !isDone)
            {
               
                // The timer runs only while no dialog is open or the current one has finished, so
                // a long line holds its scene.
                if (util.getDialog() == null || util.getDialog().isDone)
                {
                    sceneTimer.increment(delta);
                    if (sceneTimer.hasTriggered())
                    {
                        incrementScene();
                    }
                }
            }
        }

        public void Render(GameTime delta)
        {
            if (hasStarted && !isDone && currentImage != null)
            {
                Game1.spriteBatch.Draw(currentImage, new Vector2(15f, 5f), Color.White);
            }
        }

        //Helper function for constructing data
        public static String[] makeDialogData(string text, string avatar)
        {
            string[] data = new string[2];
            data[0] = text;
            data[1] = avatar;
            return data;
        }
    }
}

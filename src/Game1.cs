/*
 * Runs the game. The constructor fixes an 800x600 back buffer. Initialize builds a colour-to-cell
 * lookup from the swatches texture, loads all six levels through the LevelLoader and enters level
 * 0. Each frame, Update drives only the level at currentLevel and Draw renders it in two sprite
 * batch passes. Levels, object maps, vis maps and music are parallel arrays indexed by level
 * number. When a level reports Finish, NextLevel moves to the next index, builds a new camera,
 * rearms the level song and may start a cutscene assembled from the text, avatar and image arrays;
 * going past the last level rebuilds every level and returns to 0 with the ending scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Kumquat.Levels;

namespace Kumquat {
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game {
        /// <summary>
        /// Static so other classes can reach the graphics objects through Game1 without a reference
        /// to the instance; graphics and contentManager are set in the constructor, graphicsDevice
        /// in Initialize, spriteBatch in LoadContent and camera in every NextLevel call.
        /// </summary>
        public static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        public static ContentManager contentManager;
        public static GraphicsDevice graphicsDevice;
        public static CameraController camera;

        /// <summary>
        /// Index into levels, levelMusic, maps and vis for the level being played; NextLevel keeps
        /// it within 0..5 by wrapping anything past the last level back to 0.
        /// </summary>
        public static int currentLevel;
        /// <summary>
        /// Receives one LevelData per level from CreateLevels.
        /// </summary>
        private LevelLoader loader = new LevelLoader();
        /// <summary>
        /// Cleared by NextLevel and set by Update once the level's song starts, so each level entry
        /// loads and plays its song only once.
        /// </summary>
        private bool hasLevelMusicStarted;
        /// <summary>
        /// Holds the scene most recently built for number 5; initCutScene also returns it.
        /// </summary>
        private CutScene cutScene5;

        /// <summary>
        /// Song per level, indexed by currentLevel in Update; entry i belongs to levels[i], so the
        /// two arrays must stay the same length.
        /// </summary>
        private string[] levelMusic = { 
                                        "Music/puzzlerobot",
                                        "Music/slowrobot",
                                        "Music/notbeestruction",
                                        "Music/dreamsequence",
                                        "Music/puzzlerobot",
                                        "Music/evilrobots"
                                      };
        /// <summary>
        /// These initial instances are replaced by CreateLevels before any of them is played, and
        /// only the replacements go through the loader.
        /// </summary>
        private Level[] levels = { 
                                     new TestLevel(),
                                     new LaserLevel(),
                                     new DarkLevel(),
                                     new CardLevel(),
                                     new PurpleLevel(),
                                     new ChairLevel()
                                 };

        /// <summary>
        /// Image names for scene 5, turned into a list and passed whole to the CutScene, while its
        /// dialogs come from cutscene5Text and cutscene5Avatars.
        /// </summary>
        private string[] cutscene5Images = {
                                         "Cutscenes/cutscene5-1",
                                         "Cutscenes/cutscene5-3",
                                         "Cutscenes/cutscene5-2",
                                         "Cutscenes/cutscene5-4",
                                         "Cutscenes/cutscene5-5",
                                         "Cutscenes/cutscene5-6",
                                         "Cutscenes/yeah",
                                         "Cutscenes/thatwouldbecool"
                                     };
        private string[] cutscene4Images = {
                                         "Cutscenes/cutscene5-1",
                                         "Cutscenes/MolePeopleSlide1",
                                         "Cutscenes/Elvis",
                                         "Cutscenes/Elvis",
                                         "Cutscenes/MolePeopleSlide1",
                                         "Cutscenes/elvissmile copy",
                                         "Cutscenes/everyonedance",
                                         "Cutscenes/yeah",
                                         "Cutscenes/thatwouldbecool"
                                     };

        /// <summary>
        /// Each entry is a speaker, a newline, then the spoken line; initCutScene makes one dialog
        /// per text entry, pairing it with the avatar at the same index, so the avatar array needs
        /// at least as many entries.
        /// </summary>
        private string[] cutscene5Text = {
                                        "Dave:\n ...",
                                        "Dave:\n at last.....",
                                        "Dave:\n The Golden Dave of Eastern Manitopiazadu.\n At last I have found it!",
                                        "Dave:\n !",
                                        "Dave:\n The cave, it crumbles! Good thing I have my...",
                                        "Dave:\n ...MAGIC CARPET!",
                                        "Dave:\n ...",
                                        "Dave:\n Yeah,",
                                        "Dave:\n That would be cool."
                                    };
        private string[] cutscene4Text = {
                                        "Dave:\n ...",
                                        "Mole People:\n You have disturbed our sacred realm. We must take you to our leader.",
                                        "Dave:\n Oh my god!",
                                        "Elvis:\n Hey.",
                                        "Mole People:\n Decide his fate!\n Decide his fate!!",
                                        "Elvis: \n ...",
                                        "Mole People:\n Everyone dance!!",
                                        "Dave:\n Yeah ... ",
                                        "Dave:\n That would be cool!"
                                    };
        private string[] cutscene4Avatars = {
                                        "Avatars/dave",
                                        "Avatars/molepeople",
                                        "Avatars/dave",
                                        "Avatars/elvis",	
                                        "Avatars/molepeople",
                                        "Avatars/elvis",	
                                        "Avatars/molepeople",
                                        "Avatars/dave",
                                        "Avatars/dave"
                                             };
        private string[] cutscene5Avatars = {
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave",
                                        "Avatars/dave"
                                             };

        /// <summary>
        /// Scene 1, started when NextLevel enters level 1; its text, avatar and image arrays have
        /// eight entries each.
        /// </summary>
        private string[] cutscene1Text = {
                                        "Dave:\n My name is Dave.",
                                        "Dave:\n I was born on the streets of New York, and through my sweat and blood I came to be here.",	
                                        "Dave:\n Here: The grand opening of the Billy G. Central Place.",
                                        "Dave:\n So here I am.",
                                        "Dave:\n Standing in line.",
                                        "Dave:\n On the other side of that door, is something. Something important, I am told.",
                                        "Dave:\n I don't know what it is, but I must find out.",
                                        "Dave:\n I will find that something -- through any means necessary."
                                    };

        private string[] cutscene1Avatars = {
                                        "Avatars/dave",
                                        "Avatars/dave",	
                                        "Avatars/dave",	
                                        "Avatars/dave",	
                                        "Avatars/dave",	
                                        "Avatars/dave",	
                                        "Avatars/dave",	
                                        "Avatars/dave"
                                             };


        private string[] cutscene1Images = {
                                         "Cutscenes/opening1",
                                         "Cutscenes/opening1",	
                                         "Cutscenes/opening1",	
                                         "Cutscenes/opening1",	
                                         "Cutscenes/opening2",	
                                         "Cutscenes/yeah",
                                         "Cutscenes/thatwouldbecool",
                                         "Cutscenes/title1"
                                     };
        /// <summary>
        /// Data for scene number 2, which NextLevel requests on entering level 2.
        /// </summary>
        private string[] cutscene6Text = {
                                        "Dave:\n ...",
                                        "Ridiculously Pretty Girl:\n Somebody help me! I'm captured by pirates!",
                                        "Dave:\n Oh man! Ridiculously Pretty Girl! I haven't seen you since high school!",	
                                        "RPG:\n Look out, Dave! It's Blackbeard the Black Bear!",	
                                        "Blackbeard:\n RAAWWWWWWR!!!",	
                                        "Pow!",	
                                        "RPG:\n You are so amazing and sexy, Dave! Let us make love in the moonlight!",	
                                        "Dave:\n Yeah ... ",
                                        "Dave:\n That would be cool!"
                                    };
        private string[] cutscene6Avatars = {
                                        "Avatars/dave",
                                        "Avatars/RPG",	
                                        "Avatars/dave",	
                                        "Avatars/RPG",	
                                        "Avatars/blackbeard",	
                                        "Avatars/dave",	
                                        "Avatars/RPG",	
                                        "Avatars/dave",
                                        "Avatars/dave"
                                             };

        private string[] cutscene6Images = {
                                         "Cutscenes/cutscene5-1",
                                         "Cutscenes/cutscene2-1",	
                                         "Cutscenes/cutscene5-3",	
                                         "Cutscenes/cutscene2-1",	
                                         "Cutscenes/cutscene2-2",	
                                         "Cutscenes/cutscene2-3",	
                                         "Cutscenes/cutscene2-4",	
                                         "Cutscenes/yeah",
                                         "Cutscenes/thatwouldbecool"
                                     };
        /// <summary>
        /// Scene 6, the ending, requested when NextLevel is called with one past the last level.
        /// </summary>
        private string[] endingAvatars = { "Avatars/mouse", "Avatars/dave" };
        private string[] endingImages = { "Cutscenes/mouse1", "Cutscenes/mouse2" };
        private string[] endingText = { "Mouse:\n ...Squeak?", "Dave:\n Best. Room. Ever." };


        /// <summary>
        /// Object map asset per level; CreateLevels loads maps[i] as level i's ObjectMap.
        /// </summary>
        private string[] maps = { "Maps/testmap", "Maps/laser_map", "Maps/lights_level_map", "Maps/card", "Maps/level_6_input_map", "Maps/chairlevelObjects" };
        /// <summary>
        /// Row i holds level i's render maps: column 0 is always loaded as RenderMap, and a
        /// non-empty column 1 is loaded as RenderMap2 and sets IsTwoMaps.
        /// </summary>
        private string[,] vis = {{"Maps/card-vis","", }, {"Maps/laser_map_sprites", "Maps/laser_map_sprites2" },{"Maps/lights_level_sprites", "Maps/lights_level_sprites2"},
                                    {"Maps/card-vis-bottom-layer", "Maps/card-vis-top-layer"}, {"Maps/level_6_vis_map", "" }, {"Maps/chairlevelSprites", "" } }; //different maps for pixel reference

        /// <summary>
        /// Filled by initVisMap and handed by reference to every LevelData as its CellDictionary,
        /// so all levels share one lookup from swatch colour to cell.
        /// </summary>
        public IDictionary<Color, Cell> VisMap = new Dictionary<Color, Cell>();

        /// <summary>
        /// Creates the device manager and points the content manager at the Content folder;
        /// ApplyChanges applies the 800x600 buffer and disabled multisampling immediately.
        /// </summary>
        public Game1() {
            Game1.graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            contentManager = Content;
            graphics.PreferMultiSampling = false;
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            graphics.ApplyChanges();
        }

     

        /// <summary>
        /// Enters level num. For example, finishing level 4 calls NextLevel(5), which starts scene
        /// 5 over level 5; finishing level 5 calls NextLevel(6), which is past the six levels, so
        /// every level is rebuilt, currentLevel becomes 0 and the ending is built from num 6.
        /// </summary>
        protected void NextLevel(int num) {
            currentLevel = num;
            // levels.Count() is 6, so any num of 6 or more wraps, and the rebuild supplies fresh
            // level objects instead of reusing the finished ones.
            if(currentLevel >= levels.Count())
            {
                CreateLevels();
                currentLevel = 0;
            }

            // The cutscene is built from the incoming number, so num 6 (one past the last level)
            // still selects the ending scene instead of becoming level 0's scene. It is built after
            // the levels are rebuilt, so it hands its dialog to the Utils of the new level 0.
            CutScene cs = initCutScene(num); // must init cutscene BEFORE level since the levels need a cutscene object to pass in ref to cutscene

            Level level = levels[currentLevel];
                
            // A new camera is built from the entered level's player entity and tile world, so it
            // has to be replaced whenever currentLevel changes; Draw uses its transform.
            camera = new CameraController(new XNA2dCamera(this), 0.05f, Vector2.Zero, level.PlayerSystem.GetEnt(), level.TileWorld);
            // Rearmed so Update starts this level's song once the level has no cutscene or its
            // cutscene is done.
            hasLevelMusicStarted = false;

            //start cutscene
            if (cs != null) {
                level.Utils.startCutscene(cs);
            }



        }

        /// <summary>
        /// Maps a scene number to a new CutScene: 1, 2, 4 and 5 use the Utils of
        /// levels[currentLevel], 6 uses levels[0], and any other number, including 0 and 3, returns
        /// null. Because it reads currentLevel, the caller must set currentLevel first, as
        /// NextLevel does. Each dialog comes from CutScene.makeDialogData on one text and one
        /// avatar entry, and the image list and song name go to the constructor unchanged.
        /// </summary>
        public CutScene initCutScene(int scene) {
            if (scene == 5) {
                List<string[]> dialogs = new List<string[]>();
                for (int i = 0; i < cutscene5Text.Length; i++) {
                    string[] data = CutScene.makeDialogData(cutscene5Text[i], cutscene5Avatars[i]);
                    dialogs.Add(data);
                }
                cutScene5 = new CutScene(cutscene5Images.ToList<string>(), dialogs, levels.ElementAt(currentLevel).Utils, "Music/dreamsequence");
                return cutScene5;
            } else if (scene == 4) {
                List<string[]> dialogs = new List<string[]>();
                for (int i = 0; i < cutscene4Text.Length; i++) {
                    string[] data = CutScene.makeDialogData(cutscene4Text[i], cutscene4Avatars[i]);
                    dialogs.Add(data);
                }
                CutScene cutScene4 = new CutScene(cutscene4Images.ToList<string>(), dialogs, levels.ElementAt(currentLevel).Utils, "Music/dreamsequence");
                return cutScene4;
            } else if (scene == 1) {
                List<string[]> dialogs = new List<string[]>();
                for (int i = 0; i < cutscene1Text.Length; i++) {
                    string[] data = CutScene.makeDialogData(cutscene1Text[i], cutscene1Avatars[i]);
                    dialogs.Add(data);
                }
                CutScene cutScene1 = new CutScene(cutscene1Images.ToList<string>(), dialogs, levels.ElementAt(currentLevel).Utils, "Music/puzzlerobot");
                return cutScene1;
            } else if (scene == 2) {
                // Scene 2 is built from the cutscene6 text, avatar and image arrays.
                List<string[]> dialogs = new List<string[]>();
                for (int i = 0; i < cutscene4Text.Length; i++) {
                    string[] data = CutScene.makeDialogData(cutscene6Text[i], cutscene6Avatars[i]);
                    dialogs.Add(data);
                }
                CutScene cutScene6 = new CutScene(cutscene6Images.ToList<string>(), dialogs, levels.ElementAt(currentLevel).Utils, "Music/dreamsequence");
                return cutScene6;
            } else if(scene == 6) {
                List<string[]> dialogs = new List<string[]>();
                for (int i = 0; i < endingText.Length; i++) {
                    string[] data = CutScene.makeDialogData(endingText[i], endingAvatars[i]);
                    dialogs.Add(data);
                }
                // The ending plays over level 0, the menu that NextLevel has just rebuilt.
                CutScene ending = new CutScene(endingImages.ToList(), dialogs, levels.ElementAt(0).Utils, "Music/dreamsequence");
                return ending;
            }

            return null;
        }

        /// <summary>
        /// Samples the top-left pixel of each 32x32 block of the texture and maps its colour to
        /// that block's cell coordinates. GetData fills mapData row by row, so pixel (x, y) sits at
        /// Width*y + x; for example, pixel (64, 32) is read from index Width*32 + 64 and becomes
        /// Cell(2, 1).
        /// </summary>
        public void initVisMap(Texture2D map) {
            Color[] mapData = new Color[map.Width * map.Height];
            map.GetData(mapData);

            for (int x = 0; x < map.Width; x += 32) {
                for (int y = 0; y < map.Height; y += 32) {
                    Cell newCell = new Cell(x / 32, y / 32);
                    Color color = mapData[(map.Width * y) + x];

                    // The scan runs column by column from the left, so a colour keeps the first
                    // cell found; later blocks of the same colour are ignored, and a repeat call
                    // only adds colours not seen before.
                    if (!VisMap.ContainsKey(color)) {
                        VisMap.Add(color, newCell);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every level with a new instance and loads it. For each index i, the object map,
        /// one or two render maps, the shared tile sheet and VisMap are bundled into a LevelData
        /// and handed to the loader. ContentManager caches assets by name, so the rebuild after the
        /// ending reuses textures that are already loaded.
        /// </summary>
        protected void CreateLevels() {
            levels[0] = new TestLevel();
            levels[1] = new Kumquat.Levels.LaserLevel();
            levels[2] = new Kumquat.Levels.DarkLevel();
            levels[3] = new Kumquat.Levels.CardLevel();
            levels[4] = new Kumquat.Levels.PurpleLevel();
            levels[5] = new Kumquat.Levels.ChairLevel();

            // The loop runs over levels.Length, so maps and vis need at least one entry for each
            // level.
            for (int i = 0; i < levels.Length; ++i) {
                LevelData data = new LevelData();
                data.Level = levels[i];
                data.ObjectMap = contentManager.Load<Texture2D>(maps[i]);
                data.RenderMap = contentManager.Load<Texture2D>(vis[i,0]);

                if (vis[i, 1].Length > 0) {
                    data.RenderMap2 = contentManager.Load<Texture2D>(vis[i, 1]);
                    data.IsTwoMaps = true;
                } else {
                    data.IsTwoMaps = false;
                }

                data.TileSheet = contentManager.Load<Texture2D>("alextiles");
                data.CellDictionary = this.VisMap;
                loader.LoadLevel(data);
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize() {
            // Runs first because XNA's Game.Initialize calls LoadContent, which creates
            // spriteBatch, and readies GraphicsDevice for the texture loads below.
            base.Initialize();
            Game1.graphicsDevice = this.GraphicsDevice;

            // Initialize Visitility Map
            initVisMap(contentManager.Load<Texture2D>("swatches"));
            // Runs after initVisMap, so the shared VisMap is already filled when each LevelData
            // reaches the loader, and before NextLevel, which reads the loaded level's player
            // entity and tile world.
            CreateLevels();

            Game1.currentLevel = 0;
            // Enters level 0 through the same path as later levels, which creates the camera and
            // rearms the music; initCutScene has no scene for 0.
            NextLevel(currentLevel);

            CutScene startingCutscene = initCutScene(0);
            if (startingCutscene != null) {
                levels[currentLevel].Utils.startCutscene(startingCutscene);
            }
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent() {
            // Create a new SpriteBatch, which can be used to draw textures.
            Game1.spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent() {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime) {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // Music waits while the level's cutscene is still running; the flag limits loading and
            // Play to the first frame after the scene ends, or to the first frame of a level that
            // has none.
            if (levels[currentLevel].Utils.cutscene == null || levels[currentLevel].Utils.cutscene.isDone) {
                if (!hasLevelMusicStarted) {
                    Song levelSong = contentManager.Load<Song>(levelMusic[currentLevel]);
                    MediaPlayer.Volume = 0.43f;
                    // Playback repeats at a fixed volume, so the song loops for the rest of the
                    // level.
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(levelSong);
                    hasLevelMusicStarted = true;
                }
            }

            // The level updates before its Running status is read, so a level that finishes this
            // frame is switched out in the same Update.
            levels[currentLevel].Update(gameTime);
            camera.update(gameTime);

            // Only Finish and Quit act here; Continue and Restart change nothing, and Pause, which
            // has no case, also leaves the switch without effect.
            switch(levels[currentLevel].Running) {
                case LevelStatus.Finish:
                    // The finished level's sound system is stopped before NextLevel, because after
                    // that call currentLevel points at the new level.
                    levels[currentLevel].SoundSystem.Stop();
                    NextLevel(currentLevel + 1);
                    break;
                case LevelStatus.Quit:
                    this.Exit();
                    break;
                case LevelStatus.Continue:
                    break;
                case LevelStatus.Restart:
                    break;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime) {
            // Two passes follow: the world through the camera transform, then the overlay with no
            // transform, so the overlay is drawn in screen coordinates and lands on top of the
            // world.
            GraphicsDevice.Clear(Color.Black);

            // Begin the sprite batch, and transform it as necessary
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, transformMatrix: camera.transform);

            // Draw the level through the camera 
            levels[currentLevel].Render(gameTime);

            // End the sprite batch usage
            spriteBatch.End();
            
            // Begin a new sprite batch just for the level's overlay (if there happens to be one
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // See RenderOverlay in levels, sometimes nothing is here
            levels[currentLevel].RenderOverlay(gameTime);

            // End it. 
            spriteBatch.End();


            base.Draw(gameTime);
        }
    }
}

using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Kumquat
{
    /// <summary>
    /// The base class all levels derive from.
    /// </summary>
    public abstract class Level
    {
        /// <summary>
        /// Colors used by a level to mark certain special points in the level.
        /// </summary>
        public static readonly Color COL_PLAYER = new Color(0, 255, 0);
        /// <summary>
        /// These special points are matched against pixel colours in the object map passed to
        /// ObjectAdded.
        /// </summary>
        public static readonly Color COL_EXIT = new Color(255, 0, 0);

        public TileWorld TileWorld { get; private set; }
        public AnimationSystem AnimationSystem { get; private set; }
        public Player PlayerSystem { get; private set; }
        public Utils Utils { get; private set; }
        public TileRenderer TileRenderer { get; private set; }
        public TileRenderer TileRenderer2 { get; private set; }
        public SoundSystem SoundSystem { get; private set; }
        public LevelStatus Running { get; set; }

        /// <summary>
        /// Starts at -1 so the first id from NewEntity is 0.
        /// </summary>
        private int lastEntity = -1;

        public Level()
        {
            Running = LevelStatus.Continue;
            this.TileWorld = new TileWorld();
            this.AnimationSystem = new AnimationSystem();
            PlayerSystem = new Player();
            // This second assignment replaces the first AnimationSystem before anything can use
            // it.
            this.AnimationSystem = new AnimationSystem();
            this.Utils = new Utils(this);
            this.TileRenderer = new TileRenderer();
            TileRenderer2 = new TileRenderer();
            this.SoundSystem = new SoundSystem();
        }


        /// <summary>
        /// This method is to be implemented by the subclass.  It is called after everything else is set up,
        /// and should handle initializing value that rely on the level being set up (e.g. patrolling robots).
        /// 
        /// Level implementations should use this method to add everything in the level (e.g. agents)
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// This method is to be implemented by the subclass.  It is the last method to be called.
        /// </summary>
        public virtual void InitializeDone()
        {
        }

        /// <summary>
        /// This method is to be implemented by the subclass.  It is called when an object in the 
        /// color mapping is detected.
        /// </summary>
        /// <param name="cell">The position of the cell with the colored object</param>
        /// <param name="color">The color of the object</param>
        public abstract void ObjectAdded(Cell cell, Color color);

        /// <summary>
        /// This method is to be implmented by the subclass.  Only put update logic in this method.
        /// </summary>
        /// <param name="time">A snapshot of the current time</param>
        public virtual void Update(GameTime time)
        {
            // While paused, world, player, animation and sound stop, but the O key check and Utils
            // still run every frame.
            if (Running != LevelStatus.Pause)
            {
                TileWorld.Update(time);
                PlayerSystem.Update(time);
                AnimationSystem.Update(time);
                SoundSystem.Update(time);
            }
            // Holding O finishes the level from any state, pause included.
            if (Keyboard.GetState().IsKeyDown(Keys.O))
            {
                Running = LevelStatus.Finish;
            }
            // Runs even when paused, so overlays and helpers keep updating.
            Utils.Update(time);
        }

        /// <summary>
        /// This method is to be implmented by the subclass.  Only put rendering logic in this method.
        /// </summary>
        /// <param name="time">A snapshot of the current time</param>
        public virtual void Render(GameTime time)
        {
            TileRenderer.Render(Vector2.Zero);
            // The second renderer draws over the first; if it was never loaded it still receives
            // the Render call.
            TileRenderer2.Render(Vector2.Zero);
            AnimationSystem.Render(time);

        }

        /// <summary>
        /// This method is to be implemeneted by the subclass.  Only put rendering logic in this method.
        /// This method is called after Render, and so is useful for rendering overlays.
        /// </summary>
        /// <param name="time">A snapshot of the current time</param>
        public virtual void RenderOverlay(GameTime time)
        {
            Utils.RenderOverlay(time);
        }

        /// <summary>
        /// Returns a new entity id for level use.
        /// </summary>
        public int NewEntity()
        {
            // Ids are unique only within one level instance.
            return ++lastEntity;
        }
    }
}

/*
 * Title menu level with Play and Quit entries over a background image. Up and Down choose the
 * entry. Space or Enter ends the level, with Finish for Play or Quit for Quit. RenderOverlay draws
 * the chosen entry in light blue with a sphere beside it. The level also creates a player entity
 * in its tile world.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework.Input;

namespace Kumquat
{
    class TestLevel : Level
    {
        private SpriteFont Font;

        /// <summary>
        /// Sphere positions for entries 0 and 1, indexed by selected.
        /// </summary>
        private Vector2[] SelectorPos = new Vector2[] {
            new Vector2(240, 270),
            new Vector2(240, 330)
        };

        /// <summary>
        /// Label positions for entries 0 and 1; RenderOverlay writes the same points directly.
        /// </summary>
        private Vector2[] TextPos = new Vector2[] {
            new Vector2(290, 260),
            new Vector2(290, 320)
        };

        private Texture2D backgroundImage;

        private AnimationSequence selectorSeq;

        private int selector;

        private Texture2D sphere;

        /// <summary>
        /// Currently selected menu item
        /// </summary>
        private int selected;

        public override void Initialize()
        {
            Font = Game1.contentManager.Load<SpriteFont>("Default");
            backgroundImage = Game1.contentManager.Load<Texture2D>("title1");
            sphere = Game1.contentManager.Load<Texture2D>("sphere");
            // The selector sequence uses the sphere's single frame at cell (0, 0) for three
            // directions.
            selectorSeq = new AnimationSequence(sphere, 32, true);
            selectorSeq.AddSprite(Animation.Default, Direction.Down, new Cell(0, 0));
            selectorSeq.AddSprite(Animation.Default, Direction.Up, new Cell(0, 0));
            selectorSeq.AddSprite(Animation.Default, Direction.Left, new Cell(0, 0));
            // NewEntity counts up from 0, so the selector takes id 0 and the player takes id 1.
            selector = NewEntity();
            int player = NewEntity();
            PlayerSystem.Initialize(TileWorld, AnimationSystem, player);
            // The player starts at tile (7, 7), pushable, with a box inset 0.15 on each side.
            TileWorld.CreateEntity(player, new Vector2(7, 7), Vector2.Zero, CollisionClass.Pushable, new BoundingBox2(
                new Vector2(0.15f, 0.15f),
                new Vector2(0.85f, 0.85f)));
        }

        public override void ObjectAdded(Cell cell, Color color)
        {
        }

        public override void Update(GameTime time)
        {
            KeyboardState state = Keyboard.GetState();
            // Keys are read as held, not as newly pressed. Up and Down take priority, so Enter
            // held together with an arrow does nothing that frame.
            if (state.IsKeyDown(Keys.Up))
            {
                selected = 0;
            }
            else if (state.IsKeyDown(Keys.Down))
            {
                selected = 1;
            }
            else if (state.IsKeyDown(Keys.Space) || state.IsKeyDown(Keys.Enter))
            {
                if (selected == 0)
                {
                    Running = LevelStatus.Finish;
                }
                else if (selected == 1)
                {
                    Running = LevelStatus.Quit;
                }
            }
            // base.Update also finishes the level while O is held.
            base.Update(time);
        }

        public override void RenderOverlay(GameTime time)
        {
            Color c1, c2;
            if (selected == 0)
            {
                c1 = Color.LightBlue;
                c2 = Color.White;
            }
            else
            {
                c2 = Color.LightBlue;
                c1 = Color.White;
            }
            Game1.spriteBatch.Draw(backgroundImage, new Vector2(0, 0), Microsoft.Xna.Framework.Color.White);
            // selected is only ever 0 or 1, so it always indexes within SelectorPos.
            Game1.spriteBatch.Draw(sphere, SelectorPos[selected], Microsoft.Xna.Framework.Color.White);
            SimpleGraphics.drawStrokedText("Play", Font, new Vector2(290,260), c1, Microsoft.Xna.Framework.Color.Black, 2);
            SimpleGraphics.drawStrokedText("Quit", Font, new Vector2(290,320), c2, Microsoft.Xna.Framework.Color.Black, 2);
            // The cutscene and dialog of Utils.RenderOverlay go over the menu graphics. They come
            // before the base Render, whose tile renderer restarts the batch with the camera
            // transform; the tile world and animations are then drawn after them.
            Utils.RenderOverlay(time);
            base.Render(time);
        }
    }
}

/*
 * Builds a level from a LevelData. The render maps go to the level's tile renderers, and the
 * object map's pixels become a wall grid for the tile world. The level's own setup hooks run after
 * that. Level.Initialize runs after the systems are initialized but before ObjectAdded, and
 * InitializeDone runs last.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat
{
    class LevelLoader : ILevelLoader
    {
        private static readonly Microsoft.Xna.Framework.Color WALL_COLOR = Microsoft.Xna.Framework.Color.Black;
        private static readonly Microsoft.Xna.Framework.Color FLOOR_COLOR = Microsoft.Xna.Framework.Color.White;

        public void LoadLevel(LevelData data)
        {
            // Build world
            data.Level.TileRenderer.Load(data.TileSheet, data.RenderMap, data.CellDictionary, 32);
            // The second renderer is loaded only for two-map levels, using the same sheet,
            // dictionary and 32 tile size.
            if (data.IsTwoMaps)
            {
                data.Level.TileRenderer2.Load(data.TileSheet, data.RenderMap2, data.CellDictionary, 32);
            }

            // Build terrain
            Texture2D objectMap = data.ObjectMap;
            Microsoft.Xna.Framework.Color[] objectMapData = new Microsoft.Xna.Framework.Color[objectMap.Width * objectMap.Height];
            objectMap.GetData<Microsoft.Xna.Framework.Color>(objectMapData);
            // A cell is set to true exactly when its pixel is black; every other colour leaves it
            // false.
            bool[,] terrain = new bool[data.ObjectMap.Width, data.ObjectMap.Height];
            for (int y = 0; y < objectMap.Height; y++)
            {
                for (int x = 0; x < objectMap.Width; x++)
                {
                    // Pixels are stored row by row, so on a map 20 wide, cell (3, 2) is at 3 +
                    // 20*2 = 43.
                    int dataLocation = x + (objectMap.Width * y);
                    Microsoft.Xna.Framework.Color color = objectMapData[dataLocation];
                    terrain[x, y] = color == WALL_COLOR;
                }
            }

            // Start up
            data.Level.AnimationSystem.Initialize(Game1.graphicsDevice, data.Level.TileWorld, Game1.spriteBatch);
            data.Level.TileWorld.Initialize(terrain, data.Level, false);
            data.Level.PlayerSystem.Level = data.Level;
            data.Level.Initialize();
            data.Level.SoundSystem.Initialize();

            // Build objects
            for (int y = 0; y < objectMap.Height; y++)
            {
                for (int x = 0; x < objectMap.Width; x++)
                {
                    int dataLocation = x + (objectMap.Width * y);
                    Microsoft.Xna.Framework.Color color = objectMapData[dataLocation];
                    // Every non-white pixel, black walls included, is reported to the level with
                    // its cell and colour.
                    if (color != FLOOR_COLOR)
                    {
                        data.Level.ObjectAdded(new Cell (x, y), color);
                    }
                }
            }

            // Done initializing
            data.Level.InitializeDone();
        }
    }
}

/*
 * Turns a colour-coded level image into tile-sheet source rectangles once, then draws those tiles
 * every frame. Load reads each pixel of the map and looks up its colour in the colour-to-cell
 * mapping. It stores an empty rectangle for black or unknown colours. Render skips those and draws
 * the rest at one tile per pixel, offset by the given corner.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Kumquat {
    public class TileRenderer {
        private Texture2D tile_sheet;
        private Dictionary<Color, Cell> color_cell_mapping;

        private int tile_dim;
        private int level_x;
        private int level_y;
        private Rectangle[,] tex_coords;

        public void Load(Texture2D t_sheet, Texture2D r_map, IDictionary<Color, Cell> c_mapping, int t_dim) {
            tile_sheet = t_sheet;
            // The cast requires the caller to pass a Dictionary<Color, Cell>; any other
            // IDictionary throws an InvalidCastException here.
            color_cell_mapping = (Dictionary<Color, Cell>)c_mapping;
            tile_dim = t_dim;
            level_x = r_map.Width;
            level_y = r_map.Height;
            tex_coords = new Rectangle[level_x, level_y];
            Color[] colors = new Color[level_x * level_y];
            r_map.GetData<Color>(colors);
            for (int x = 0; x < level_x; x++) {
                for (int y = 0; y < level_y; y++) {
                    tex_coords[x, y] = new Rectangle(0, 0, 0, 0);
                    // GetData fills colours row by row, so pixel (x, y) is at x + y × width.
                    int ind = x + y * level_x;
                    Color col = colors[ind]; 
                    if (col != Color.Black && color_cell_mapping.ContainsKey(col)) {
                        Cell cell = color_cell_mapping[col];
                        // Cell holds the tile's column and row in the sheet; with tile_dim 16,
                        // cell (2, 1) gives source (32, 16, 16, 16).
                        tex_coords[x, y] = new Rectangle(cell.X * tile_dim, cell.Y * tile_dim, tile_dim, tile_dim);
                    }
                }
            }
        }

        public void Render(Vector2 top_left_corner) {
            // The outer loop walks the map's first index (width) and the inner loop its second.
            // For each column, the current batch is ended and an immediate one begun with the
            // camera transform, which is left open for the caller.
            for(int y = 0; y < level_x; y++){
                Game1.spriteBatch.End();

                Game1.spriteBatch.Begin(SpriteSortMode.Immediate,
                    BlendState.NonPremultiplied,
                    transformMatrix: Game1.camera.transform);
                for (int x = 0; x < level_y; x++) {
                    Rectangle source = tex_coords[y, x];

                    // Make sure the source is valid
                    if (source.Height > 0) {
                        // Find top left corner of the cell of the screen we would like to draw to,
                        // one row down from the offset as the sprites are drawn (at pos.Y + 1)
                        Vector2 dpos = top_left_corner + new Vector2(y * tile_dim, (x + 1) * tile_dim);
                        Rectangle destination = new Rectangle((int) dpos.X, (int) dpos.Y, tile_dim, tile_dim);
                        
                        Game1.spriteBatch.Draw(tile_sheet, destination, source, Color.White, 0, Vector2.Zero, SpriteEffects.None, 1f);
                    }
                }
            }
        }
    }
}

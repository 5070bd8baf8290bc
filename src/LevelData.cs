/*
 * Groups the textures, the target level and the colour-to-cell dictionary that
 * LevelLoader.LoadLevel reads; RenderMap2 is used only when IsTwoMaps is true.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Kumquat
{
    struct LevelData
    {
        public Texture2D ObjectMap { get; set; }
        public Level Level { get; set; }
        public Texture2D RenderMap { get; set; }
        public Texture2D RenderMap2 { get; set; }
        public Boolean IsTwoMaps { get; set; }
        public Texture2D TileSheet { get; set; }
        public IDictionary<Color, Cell> CellDictionary { get; set; }
    }
}

/*
 * An axis-aligned 2D box with translation and overlap tests.
 */
using System;
using Microsoft.Xna.Framework;

namespace Kumquat
{
    public struct BoundingBox2
    {
        public Vector2 TopLeft;
        public Vector2 BottomRight;

        public BoundingBox2(Vector2 min, Vector2 max)
        {
            TopLeft = min;
            BottomRight = max;
        }

        public Boolean intersects(BoundingBox2 other)
        {
            // The tests are strict: boxes that only share an edge, such as X spans 0–1 and 1–2, do
            // not intersect.
            if (BottomRight.Y <= other.TopLeft.Y || TopLeft.Y >= other.BottomRight.Y)
                return false;
            if (BottomRight.X <= other.TopLeft.X || TopLeft.X >= other.BottomRight.X)
                return false;
            return true;
        }

        /// <summary>
        /// Returns a moved copy and leaves this box unchanged.
        /// </summary>
        public BoundingBox2 Translate(Vector2 v)
        {
            return new BoundingBox2(TopLeft + v, BottomRight + v);
        }

    }
}

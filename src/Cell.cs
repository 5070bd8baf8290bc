/*
 * A plain integer x/y pair used for grid cells and sprite positions.
 */
namespace Kumquat
{
    public struct Cell
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Cell(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }
    }
}

/*
 * One tile of a tile region's grid: its column and row and its centre on the stage (micrometres).
 */
namespace Zenlelio.Micro.Acquisition
{
    public class Tile
    {
        public Tile(int column, int row, double x, double y)
        {
            Column = column;
            Row = row;
            X = x;
            Y = y;
        }

        public int Column { get; private set; }

        public int Row { get; private set; }

        public double X { get; private set; }

        public double Y { get; private set; }
    }
}

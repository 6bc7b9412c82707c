namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// A well position: X is the column, Y the row.
    /// </summary>
    public struct Point2D
    {
        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}

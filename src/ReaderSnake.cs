using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ExecutionEngine
{
    public static class ReaderSnake
    {
        /// <summary>
        /// Orders the wells line by line (columns for Column, rows for Row), every second line
        /// backwards, so the reader moves along a snake path.
        /// </summary>
        public static List<Point2D> OrderByMovement(MovementType movementType, IEnumerable<Point2D> area)
        {
            var byColumn = movementType == MovementType.Column;
            var lines = area.GroupBy(p => byColumn ? p.X : p.Y).OrderBy(g => g.Key).ToList();
            var wells = new List<Point2D>();
            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i].OrderBy(p => byColumn ? p.Y : p.X);
                wells.AddRange(i % 2 == 0 ? line : line.Reverse());
            }
            return wells;
        }
    }
}

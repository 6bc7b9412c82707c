/*
 * Holds the wells the runner is working on; Run sets CurrentArea first.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.Platform.ExecutionEngine
{
    public class LayoutData
    {
        public List<Point2D> CurrentArea { get; set; }
    }
}

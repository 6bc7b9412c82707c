/*
 * Runs its children over the wells block by block; the tests treat a null WellCount as one well.
 */
using System;

namespace Brimerel.MIP.Platform.Domain
{
    public class WellLoopStep : IProtocolStep
    {
        public int Id { get; set; }

        /// <summary>
        /// Wells per block
        /// </summary>
        public int? WellCount { get; set; }

        public TimeSpan? BlockInterval { get; set; }
    }
}

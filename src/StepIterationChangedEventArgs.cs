/*
 * Reports a well loop's progress to CurrentLoopIterationChanged handlers.
 */
using System;

namespace Brimerel.MIP.Platform.ExecutionEngine
{
    public class StepIterationChangedEventArgs : EventArgs
    {
        public bool IsInsideWellLoop { get; set; }
        public bool IsWellLoopIterationChanged { get; set; }
        public bool IsKineticIterationChanged { get; set; }
        public int DomainStepId { get; set; }
        public int WellLoopStepId { get; set; }
        /// <summary>
        /// Counts blocks from 0; the tests expect -1, with IsInsideWellLoop false, once the loop
        /// ends.
        /// </summary>
        public int WellLoopIteration { get; set; }
        public int WellLoopCount { get; set; }
    }
}

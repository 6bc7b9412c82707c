/*
 * State of one running well loop, kept on ProtocolRunner's ControlStepStack: its node, the wells
 * and child nodes still queued, and its start times. WaitInstrumentTimer measures from
 * TimerStartTime.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.Platform.ExecutionEngine
{
    public class ExecPackage
    {
        public ExecutableProtocolTreeNode ExecutionNode { get; set; }
        public int CompletedIterations { get; set; }
        public List<Point2D> Area { get; set; }
        public Queue<ExecutableProtocolTreeNode> ExecutionQueue { get; set; }
        public Queue<Point2D> Wells { get; set; }
        public DateTime StepStartTime { get; set; }
        public DateTime TimerStartTime { get; set; }
    }
}

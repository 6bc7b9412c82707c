using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.ExecutionEngine
{
    public abstract class ProtocolRunner
    {
        public event Action<IProtocolStep, DateTime> StepStarted;
        public event Action<IProtocolStep, DateTime> StepEnded;
        public event EventHandler<StepIterationChangedEventArgs> CurrentLoopIterationChanged;

        protected LayoutData LayoutData { get; set; } = new LayoutData();

        /// <summary>
        /// Packages of the loops being run, the innermost on top
        /// </summary>
        protected Stack<ExecPackage> ControlStepStack { get; set; } = new Stack<ExecPackage>();

        /// <summary>
        /// Runs the steps in turn over the area. A loop's children are run one at a time while
        /// its package is on the stack.
        /// </summary>
        public void Run(IEnumerable<ExecutableProtocolTreeNode> steps, IEnumerable<Point2D> area)
        {
            LayoutData.CurrentArea = new List<Point2D>(area);
            var queue = new Queue<ExecutableProtocolTreeNode>(steps);
            while (queue.Count > 0 || ControlStepStack.Count > 0)
            {
                if (ControlStepStack.Count > 0)
                {
                    HandleWellLoopStep();
                }
                else
                {
                    GetNextStepFromExecutableNodeQueue(queue);
                }
            }
        }

        protected abstract void InitWellLoopStep(ExecutableProtocolTreeNode node);

        protected abstract void HandleWellLoopStep();

        /// <summary>
        /// Runs a step that is no loop on the wells of LayoutData.CurrentArea.
        /// </summary>
        protected abstract bool CreateInstrumentStep(ExecutableProtocolTreeNode node);

        protected abstract void HandleCalibrations(bool isAfterBlock, ExecPackage package, bool isBeforeBlock, bool isImmediate);

        protected abstract void HandleDuration(IProtocolStep step, DateTime startTime);

        protected void GetNextStepFromExecutableNodeQueue(Queue<ExecutableProtocolTreeNode> queue)
        {
            var node = queue.Dequeue();
            if (node.Step is WellLoopStep)
            {
                InitWellLoopStep(node);
            }
            else
            {
                CreateInstrumentStep(node);
            }
        }

        protected virtual void SetInstrumentTimer(ExecPackage package, TimeSpan interval)
        {
            package.TimerStartTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Sleeps until the interval has passed since the timer was set.
        /// </summary>
        protected virtual void WaitInstrumentTimer(ExecPackage package, TimeSpan interval)
        {
            var remaining = package.TimerStartTime + interval - DateTime.UtcNow;
            if (remaining > TimeSpan.Zero)
            {
                Thread.Sleep(remaining);
            }
        }

        protected void FireStepStartedEvent(IProtocolStep step, DateTime time)
        {
            StepStarted?.Invoke(step, time);
        }

        protected void FireStepEndedEvent(IProtocolStep step, DateTime time)
        {
            StepEnded?.Invoke(step, time);
        }

        protected void FireCurrentLoopIterationEvent(StepIterationChangedEventArgs eventArgs)
        {
            CurrentLoopIterationChanged?.Invoke(this, eventArgs);
        }
    }
}

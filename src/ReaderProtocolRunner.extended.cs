/*
 * Runs a well loop step by splitting the current layout area into blocks of wells, running the
 * step's child nodes once per block, and restoring the area at the end. InitWellLoopStep either
 * hands the whole loop to the instrument, or orders the wells by movement type, pushes an
 * ExecPackage onto ControlStepStack and starts the first block. HandleWellLoopStep then advances
 * through the queued children, fills the next block when they are done, or pops the package and
 * ends the step once no wells remain. The two private counters are shared by both methods and feed
 * the iteration events. Blocks with a positive BlockInterval are paced by the instrument timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.ExecutionEngine;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ExecutionEngine;

namespace Brimerel.MIP.Reader.ExecutionEngine
{
    public abstract partial class ReaderProtocolRunner 
    {
        /// <summary>
        /// Default value if none specified
        /// </summary>
        private const MovementType DEFAULT_MEASURMENT_ORDER = MovementType.Column;

        /// <summary>
        /// Zero-based index of the current block: reset to 0 in InitWellLoopStep and raised by one
        /// for each later block.
        /// </summary>
        private int _currentWellLoopIteration;
        /// <summary>
        /// Number of blocks, rounded up. For example, 10 wells with a block size of 3 give 10 / 3 =
        /// 3, plus 1 for the remainder, so 4.
        /// </summary>
        private int _wellLoopCount;
        
        /// <summary>
        /// When null, InitWellLoopStep falls back to DefaultMeasurementOrder.
        /// </summary>
        protected virtual MovementType? CurrentMeasurementOrder { get; set; }

        /// <summary>
        /// Default instead of setting null
        /// </summary>
        protected virtual MovementType DefaultMeasurementOrder
        {
            get { return DEFAULT_MEASURMENT_ORDER; }
        }

        /// <summary>
        /// Returning true makes InitWellLoopStep skip its own block handling and call
        /// CreateInstrumentWellLoopStep instead.
        /// </summary>
        protected virtual bool IsWellLoopHandledByInstrument(ExecutableProtocolTreeNode node)
        {
            return false;
        }

        protected virtual bool CreateInstrumentWellLoopStep(ExecutableProtocolTreeNode node)
        {
            throw new NotImplementedException("Not implemented in base class");
        }

        protected virtual IKineticLoopStep GetKineticLoopFromInstrumentWellLoopStep(ExecutableProtocolTreeNode node)
        {
            throw new NotImplementedException("Not implemented in base class");
        }

        protected override void InitWellLoopStep(ExecutableProtocolTreeNode node) 
        {
            // A node with no children or an empty area returns without pushing a package or firing
            // the start event.
            if (node.Children.Count <= 0) return;
            var step = node.Step as WellLoopStep;
            if (step == null)
            {
                throw new Exception("Not a WellLoop Step");
            }
            var layout = LayoutData.CurrentArea;
            var countWells = layout.Count();
            if (countWells <= 0) return;

            if (IsWellLoopHandledByInstrument(node))
            {
                // If a kinetic loop is returned, background shake is switched on before the
                // instrument step is created and switched off after it.
                var kineticLoopStep = GetKineticLoopFromInstrumentWellLoopStep(node);
                if (kineticLoopStep != null)
                {
                    HandleBackGroundShake(kineticLoopStep, true);
                }
                CreateInstrumentWellLoopStep(node);
                if (kineticLoopStep != null)
                {
                    HandleBackGroundShake(kineticLoopStep, false);
                }
                return;
            }

            var movementType = CurrentMeasurementOrder ?? DefaultMeasurementOrder;

            var wells = ReaderSnake.OrderByMovement(movementType, layout);
            // The package keeps a copy of the original area so it can be restored when the loop
            // finishes. The Wells queue holds the wells in movement order.
            var package = new ExecPackage
            {
                ExecutionNode = node,
                CompletedIterations = 0,
                Area = new List<Point2D>(LayoutData.CurrentArea),
                ExecutionQueue = new Queue<ExecutableProtocolTreeNode>(node.Children),
                Wells = new Queue<Point2D>(wells),
            };
            ControlStepStack.Push(package);
            // CurrentArea is replaced by the wells of the current block, so the children only see
            // those wells.
            LayoutData.CurrentArea = new List<Point2D>();

            // A null WellCount means one well per block. The fill loop stops early when the queue
            // runs dry, so the last block can be smaller.
            var blockSize = step.WellCount ?? 1;
            for (short cnt = 0; cnt < blockSize && package.Wells.Count > 0; cnt++)
            {
                LayoutData.CurrentArea.Add(package.Wells.Dequeue());
            }
            package.StepStartTime = DateTime.UtcNow;
            _currentWellLoopIteration = 0;
            _wellLoopCount = countWells / blockSize;
            if ((countWells % blockSize) != 0)
            {
                _wellLoopCount += 1;
            }
            FireStepStartedEvent(step, package.StepStartTime);
            NotifyWellLoopIteration(step, _currentWellLoopIteration);
            HandleCalibrations(false, package, true, true);
            // The timer started here is waited on in HandleWellLoopStep before the next block is
            // filled.
            if (step.BlockInterval != null && step.BlockInterval > TimeSpan.Zero)
            {
                SetInstrumentTimer(package, step.BlockInterval.Value);
            }
            GetNextStepFromExecutableNodeQueue(package.ExecutionQueue);
        }

        protected override void HandleWellLoopStep()
        {
            // The package on top of the stack is expected to belong to this loop.
            var package = ControlStepStack.Peek();
            // A block ends only when its child queue is empty. Until then, each call runs the next
            // child and returns.
            if (package.ExecutionQueue.Count > 0)
            {
                GetNextStepFromExecutableNodeQueue(package.ExecutionQueue);
                return;
            }

            // if there are wells left, create next iteration of the loop, otherwise finish it.
            if (package.Wells.Count > 0)
            {
                var step = package.ExecutionNode.Step as WellLoopStep;
                if (step == null)
                {
                    throw new Exception("Execution block step expected, something else received.");
                }
                // With an interval, calibration runs and then the code waits on the timer from the
                // previous block. Without one, calibration runs with different flags and no wait.
                if (step.BlockInterval != null && step.BlockInterval > TimeSpan.Zero)
                {
                    HandleCalibrations(true, package, true, false);
                    WaitWellLoopInterval(package);
                }
                else
                {
                    HandleCalibrations(false, package, true, true);
                }
                LayoutData.CurrentArea = new List<Point2D>();

                var blockSize = step.WellCount ?? 1;
                for (short cnt = 0; cnt < blockSize && package.Wells.Count > 0; cnt++)
                {
                    LayoutData.CurrentArea.Add(package.Wells.Dequeue());
                }
                package.ExecutionQueue = new Queue<ExecutableProtocolTreeNode>(package.ExecutionNode.Children);

                _currentWellLoopIteration += 1;
                NotifyWellLoopIteration(package.ExecutionNode.Step, _currentWellLoopIteration);
                // The timer is restarted for the new block so the next interval is measured from
                // here.
                if (step.BlockInterval != null && step.BlockInterval > TimeSpan.Zero)
                {
                    HandleCalibrations(false, null, false, false);
                    SetInstrumentTimer(package, step.BlockInterval.Value);
                }
                GetNextStepFromExecutableNodeQueue(package.ExecutionQueue);
            }
            else
            {
                // The loop is finished: its package is removed and the area from before the loop
                // is restored.
                ControlStepStack.Pop();
                LayoutData.CurrentArea = new List<Point2D>(package.Area);

                HandleCalibrations(true, null, false, false);
                
                HandleDuration(package.ExecutionNode.Step, package.StepStartTime);

                // "-1" means "we are not inside the loops any more"
                NotifyWellLoopIteration(package.ExecutionNode.Step, -1);

                FireStepEndedEvent(package.ExecutionNode.Step, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Waits only when the step is a WellLoopStep with a positive BlockInterval; otherwise it
        /// does nothing.
        /// </summary>
        protected virtual void WaitWellLoopInterval(ExecPackage package)
        {
            var wellLoopStep = package.ExecutionNode.Step as WellLoopStep;
            if (wellLoopStep != null)
            {
                if (wellLoopStep.BlockInterval != null &&
                    wellLoopStep.BlockInterval > TimeSpan.Zero)
                {
                    WaitInstrumentTimer(package, wellLoopStep.BlockInterval.Value);
                }
            }
        }

        /// <summary>
        /// This method notifies the listeners i.e. the Executor for iteration informations. It sets the specific flags and the WellLoopCount according to the current iteration.
        /// </summary>
        /// <param name="step">the step which is executed</param>
        /// <param name="iteration">the current iteration</param>
        private void NotifyWellLoopIteration(IProtocolStep step, int iteration)
        {
            // An iteration of -1 marks that execution is outside the loop. WellLoopCount is the
            // count computed by the last InitWellLoopStep.
            var eventArgs = new StepIterationChangedEventArgs
            {
                IsInsideWellLoop = iteration != -1,
                IsWellLoopIterationChanged = true,
                IsKineticIterationChanged = false,
                DomainStepId = step.Id,
                WellLoopStepId = step.Id,
                WellLoopIteration = iteration,
                WellLoopCount = _wellLoopCount
            };
            FireCurrentLoopIterationEvent(eventArgs);
        }
    }
}

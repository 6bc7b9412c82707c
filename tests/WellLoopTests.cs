/*
 * Drives ReaderProtocolRunner through a recording subclass and checks the order of its hooks and
 * events for well loops. RecordingRunner turns each hook call and event into a text line in Log,
 * so a test can compare the whole sequence or filter it by prefix. Loop builds a well-loop node
 * with plain children, and Column builds a single column of wells. The tests cover block
 * splitting, snake ordering, interval waits with calibrations, loop end, instrument-run loops,
 * empty input and plain steps around a loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.ExecutionEngine;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ExecutionEngine;
using Xunit;

namespace Brimerel.MIP.Tests
{
    public class WellLoopTests
    {
        /// <summary>
        /// A plain child step. It implements IKineticLoopStep, so one instance can also serve as
        /// the kinetic loop that an instrument-run loop returns.
        /// </summary>
        private class Step : IKineticLoopStep
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// Each hook only logs, so Log shows the exact order of calls; IsHandledByInstrument and
        /// KineticLoop steer the instrument-loop hooks.
        /// </summary>
        private class RecordingRunner : ReaderProtocolRunner
        {
            public List<string> Log { get; set; } = new List<string>();
            public bool IsHandledByInstrument { get; set; }
            public IKineticLoopStep KineticLoop { get; set; }

            /// <summary>
            /// A null order leaves CurrentMeasurementOrder null; the snake test expects column
            /// order in that case.
            /// </summary>
            public RecordingRunner(MovementType? order = null)
            {
                CurrentMeasurementOrder = order;
                StepStarted += (step, time) => Log.Add("started " + step.Id);
                StepEnded += (step, time) => Log.Add("ended " + step.Id + " " + Wells());
                // IsInsideWellLoop false marks the end-of-loop report, which is logged with an
                // "outside" suffix, e.g. "iteration -1/2 outside".
                CurrentLoopIterationChanged += (sender, e) => Log.Add("iteration " + e.WellLoopIteration + "/" + e.WellLoopCount + (e.IsInsideWellLoop ? "" : " outside"));
            }

            private string Wells()
            {
                // Writes each well as X then Y, so (1,2) becomes 12; the digits stay distinct only
                // while both are below 10.
                return string.Join(",", LayoutData.CurrentArea.Select(p => p.X + "" + p.Y));
            }

            protected override bool CreateInstrumentStep(ExecutableProtocolTreeNode node)
            {
                Log.Add("step " + node.Step.Id + " " + Wells());
                return true;
            }

            protected override void HandleCalibrations(bool isAfterBlock, ExecPackage package, bool isBeforeBlock, bool isImmediate)
            {
                Log.Add($"calibrate {isAfterBlock} {package != null} {isBeforeBlock} {isImmediate}");
            }

            protected override void HandleDuration(IProtocolStep step, DateTime startTime)
            {
                Log.Add("duration " + step.Id + " " + Wells());
            }

            /// <summary>
            /// Returning true makes the runner hand the whole loop to CreateInstrumentWellLoopStep.
            /// </summary>
            protected override bool IsWellLoopHandledByInstrument(ExecutableProtocolTreeNode node)
            {
                return IsHandledByInstrument;
            }

            protected override bool CreateInstrumentWellLoopStep(ExecutableProtocolTreeNode node)
            {
                Log.Add("instrument loop " + node.Step.Id);
                return true;
            }

            /// <summary>
            /// A null result means there is no kinetic loop, so the test then expects no shake
            /// entries.
            /// </summary>
            protected override IKineticLoopStep GetKineticLoopFromInstrumentWellLoopStep(ExecutableProtocolTreeNode node)
            {
                return KineticLoop;
            }

            protected override void HandleBackGroundShake(IKineticLoopStep kineticLoopStep, bool isOn)
            {
                Log.Add("shake " + kineticLoopStep.Id + " " + isOn);
            }
        }

        /// <summary>
        /// Every loop gets Id 1, so "started 1", "ended 1" and "duration 1" refer to it; the
        /// children get the given ids.
        /// </summary>
        private static ExecutableProtocolTreeNode Loop(int? wellCount, TimeSpan? blockInterval, params int[] childIds)
        {
            var node = new ExecutableProtocolTreeNode { Step = new WellLoopStep { Id = 1, WellCount = wellCount, BlockInterval = blockInterval } };
            node.Children.AddRange(childIds.Select(id => new ExecutableProtocolTreeNode { Step = new Step { Id = id } }));
            return node;
        }

        /// <summary>
        /// Wells (1,1) to (1,count), logged as 11, 12 and so on; a count of 0 gives an empty area.
        /// </summary>
        private static List<Point2D> Column(int count)
        {
            return Enumerable.Range(1, count).Select(y => new Point2D(1, y)).ToList();
        }

        /// <summary>
        /// Three wells in blocks of two split into 11,12 and 13, and each block runs both children
        /// in order. WellLoopCount is 2, that is ceil(3 / 2), and iterations count from 0. The end
        /// report is -1 outside, and StepEnded sees the full area restored.
        /// </summary>
        [Fact]
        public void ChildrenRunInOrderOncePerBlock()
        {
            var runner = new RecordingRunner();
            runner.Run(new[] { Loop(2, null, 2, 3) }, Column(3));

            Assert.Equal(new[] { "step 2 11,12", "step 3 11,12", "step 2 13", "step 3 13" }, runner.Log.Where(l => l.StartsWith("step")));
            Assert.Equal(new[] { "started 1", "iteration 0/2", "iteration 1/2", "iteration -1/2 outside", "ended 1 11,12,13" },
                runner.Log.Where(l => l.StartsWith("started") || l.StartsWith("iteration") || l.StartsWith("ended")));
        }

        /// <summary>
        /// The area is given out of order. A null order must match Column: column 1 upward (11,12),
        /// then column 2 backward (22,21). Row takes row 1 left to right (11,21), then row 2
        /// backward (22,12).
        /// </summary>
        [Theory]
        [InlineData(null, "11,12,22,21")]
        [InlineData(MovementType.Row, "11,21,22,12")]
        public void WellsAreTakenAlongTheSnake(MovementType? order, string expected)
        {
            var runner = new RecordingRunner(order);
            // WellCount 4 fits all four wells into one block, so Single finds exactly one step
            // line.
            runner.Run(new[] { Loop(4, null, 2) }, new[] { new Point2D(2, 2), new Point2D(1, 2), new Point2D(2, 1), new Point2D(1, 1) });

            Assert.Equal("step 2 " + expected, runner.Log.Single(l => l.StartsWith("step")));
        }

        /// <summary>
        /// Two one-well blocks with a 200 ms interval; each calibrate line reads isAfterBlock,
        /// package present, isBeforeBlock, isImmediate. Only the first block calibrates immediately
        /// before its step, and the second block's calibrations come without a package.
        /// </summary>
        [Fact]
        public void BlocksWaitForTheIntervalAndCalibrateAroundIt()
        {
            var interval = TimeSpan.FromMilliseconds(200);
            var runner = new RecordingRunner();
            var watch = Stopwatch.StartNew();
            runner.Run(new[] { Loop(1, interval, 2) }, Column(2));

            // Only a lower bound is checked, because Thread.Sleep can overrun.
            Assert.True(watch.Elapsed >= interval);
            Assert.Equal(new[]
            {
                "calibrate False True True True", "step 2 11",
                "calibrate True True True False", "iteration 1/2", "calibrate False False False False", "step 2 12",
                "calibrate True False False False",
            }, runner.Log.Where(l => l.StartsWith("calibrate") || l.StartsWith("step") || l == "iteration 1/2"));
        }

        /// <summary>
        /// The last five entries fix the loop-end order: the final step, the after-block
        /// calibration, the duration with the area already restored to 11,12, the outside iteration
        /// report, and then StepEnded.
        /// </summary>
        [Fact]
        public void LoopEndCalibratesReportsDurationAndRestoresAreaBeforeEndEvents()
        {
            var runner = new RecordingRunner();
            runner.Run(new[] { Loop(1, null, 2) }, Column(2));

            Assert.Equal(new[] { "step 2 12", "calibrate True False False False", "duration 1 11,12", "iteration -1/2 outside", "ended 1 11,12" },
                runner.Log.Skip(runner.Log.Count - 5));
        }

        /// <summary>
        /// When the instrument runs the loop, Log must equal the expected lines exactly, with no
        /// started, iteration, step or calibrate lines. Shake 9 on and off surround the instrument
        /// call only when a kinetic loop is returned.
        /// </summary>
        [Theory]
        [InlineData(true, new[] { "shake 9 True", "instrument loop 1", "shake 9 False" })]
        [InlineData(false, new[] { "instrument loop 1" })]
        public void InstrumentRunsTheLoopWithShakeForAKineticLoop(bool hasKineticLoop, string[] expected)
        {
            var runner = new RecordingRunner { IsHandledByInstrument = true, KineticLoop = hasKineticLoop ? new Step { Id = 9 } : null };
            runner.Run(new[] { Loop(1, null, 2) }, Column(2));

            Assert.Equal(expected, runner.Log);
        }

        /// <summary>
        /// Neither a childless loop nor an empty area may raise any hook or event, not even
        /// StepStarted.
        /// </summary>
        [Fact]
        public void LoopWithoutChildrenOrWellsDoesNothing()
        {
            var runner = new RecordingRunner();
            runner.Run(new[] { Loop(1, null) }, Column(2));
            // Column(0) is empty, so this loop has no wells.
            runner.Run(new[] { Loop(1, null, 2) }, Column(0));

            Assert.Empty(runner.Log);
        }

        /// <summary>
        /// The plain step gets the full area both before and after the loop, so the loop must
        /// restore CurrentArea; a null WellCount runs the child once per well.
        /// </summary>
        [Fact]
        public void StepsRunInTurnOnTheCurrentAreaAndNullWellCountMeansOneWell()
        {
            var runner = new RecordingRunner();
            var plain = new ExecutableProtocolTreeNode { Step = new Step { Id = 4 } };
            runner.Run(new[] { plain, Loop(null, null, 2), plain }, Column(2));

            Assert.Equal(new[] { "step 4 11,12", "step 2 11", "step 2 12", "step 4 11,12" }, runner.Log.Where(l => l.StartsWith("step")));
        }
    }
}

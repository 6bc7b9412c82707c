// A stand-in for an instrument's runner: the reader device is not here, so its steps and
// calibrations only print what they are handed.
using System;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.ExecutionEngine;
using Brimerel.MIP.Reader.ExecutionEngine;

namespace WellLoopExample
{
    /// <summary>
    /// Not a WellLoopStep, so the runner treats it as an instrument step rather than a loop.
    /// </summary>
    public class MeasurementStep : IProtocolStep
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// Only the printing hooks are overridden here; loop handling comes from ReaderProtocolRunner.
    /// </summary>
    public class PrintingRunner : ReaderProtocolRunner
    {
        protected override bool CreateInstrumentStep(ExecutableProtocolTreeNode node)
        {
            // Names each well by row letter, then column: Y 1 is A, so Point2D(2, 3) prints as C2.
            var wells = LayoutData.CurrentArea.Select(p => (char)('A' + p.Y - 1) + p.X.ToString());
            Console.WriteLine("  step {0}: {1}", node.Step.Id, string.Join(" ", wells));
            return true;
        }

        protected override void HandleCalibrations(bool isAfterBlock, ExecPackage package, bool isBeforeBlock, bool isImmediate)
        {
            Console.WriteLine("  calibrations({0}, {1}, {2}, {3})", isAfterBlock, package == null ? "null" : "package", isBeforeBlock, isImmediate);
        }

        protected override void HandleDuration(IProtocolStep step, DateTime startTime)
        {
            // startTime must be UTC, because it is compared with DateTime.UtcNow; a local time
            // would skew the figure by the zone offset.
            Console.WriteLine("step {0} ran {1:0.0} s", step.Id, (DateTime.UtcNow - startTime).TotalSeconds);
        }
    }

    public static class Program
    {
        public static void Main()
        {
            // One loop with id 1, blocks of up to three wells and a one-second BlockInterval,
            // running steps 2 and 3 in turn.
            var loop = new ExecutableProtocolTreeNode { Step = new WellLoopStep { Id = 1, WellCount = 3, BlockInterval = TimeSpan.FromSeconds(1) } };
            loop.Children.Add(new ExecutableProtocolTreeNode { Step = new MeasurementStep { Id = 2 } });
            loop.Children.Add(new ExecutableProtocolTreeNode { Step = new MeasurementStep { Id = 3 } });
            // Columns 1–2 by rows 1–4: eight wells, A1 to D2.
            var area = Enumerable.Range(1, 2).SelectMany(x => Enumerable.Range(1, 4).Select(y => new Point2D(x, y)));

            var runner = new PrintingRunner();
            // Handlers are attached before Run, because Run raises the events while it runs.
            runner.StepStarted += (step, time) => Console.WriteLine("StepStarted {0}", step.Id);
            runner.StepEnded += (step, time) => Console.WriteLine("StepEnded {0}", step.Id);
            runner.CurrentLoopIterationChanged += (sender, e) => Console.WriteLine("iteration {0} of {1}", e.WellLoopIteration, e.WellLoopCount);
            // Returns only when both the step queue and the loop stack are empty.
            runner.Run(new[] { loop }, area);
        }
    }
}

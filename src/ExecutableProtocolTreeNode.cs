/*
 * A protocol step together with the nodes a loop runs under it; Children starts as an empty list.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Platform.ExecutionEngine
{
    public class ExecutableProtocolTreeNode
    {
        public IProtocolStep Step { get; set; }
        public List<ExecutableProtocolTreeNode> Children { get; set; } = new List<ExecutableProtocolTreeNode>();
    }
}

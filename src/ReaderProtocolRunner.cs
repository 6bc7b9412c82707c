/*
 * Reader-specific layer over ProtocolRunner. Subclasses that run kinetic loops on the instrument
 * must override HandleBackGroundShake.
 */
using System;
using Brimerel.MIP.Platform.ExecutionEngine;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.ExecutionEngine
{
    public abstract partial class ReaderProtocolRunner : ProtocolRunner
    {
        protected virtual void HandleBackGroundShake(IKineticLoopStep kineticLoopStep, bool isOn)
        {
            throw new NotImplementedException("Not implemented in base class");
        }
    }
}

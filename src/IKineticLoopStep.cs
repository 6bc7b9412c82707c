/*
 * Marks a protocol step as a kinetic loop; it adds no members.
 */
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.Reader.Domain
{
    public interface IKineticLoopStep : IProtocolStep
    {
    }
}

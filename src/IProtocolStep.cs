/*
 * Common contract for protocol steps: each exposes an integer Id.
 */
namespace Brimerel.MIP.Platform.Domain
{
    public interface IProtocolStep
    {
        int Id { get; }
    }
}

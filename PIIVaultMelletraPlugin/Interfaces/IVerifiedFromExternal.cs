/*
 * Contract for an object that reports whether it is complete.
 */
namespace PIIVaultMelletraPlugin.Interfaces
{
    public interface IVerifiedFromExternal
    {
        bool IsComplete();
    }
}

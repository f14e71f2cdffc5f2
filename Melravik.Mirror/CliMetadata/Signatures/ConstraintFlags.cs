using System;
namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// Indicates the type of constraint on a generic variable signature.
    /// </summary>
    [Flags()]
    public enum ConstraintFlags
    {
        /// <summary>
        /// None is zero, so an unconstrained variable needs no flag. Pinned is the only bit.
        /// </summary>
        None = 0,

        /// <summary>
        /// The generic variable is constrained as pinned memory.
        /// </summary>
        Pinned = 0x1
    }
}

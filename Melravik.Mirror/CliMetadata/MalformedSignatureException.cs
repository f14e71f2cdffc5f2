using System;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Thrown when a signature or custom attribute blob does not follow its grammar (ECMA-335
    /// II.23.2, II.23.3).
    /// </summary>
    [Serializable]
    public class MalformedSignatureException : Exception
    {
        /// <summary>
        /// <paramref name="data"/> is the blob and <paramref name="position"/> the offset at which
        /// reading failed; either may be unknown (null, 0).
        /// </summary>
        public MalformedSignatureException(byte[] data, int position)
            : base(string.Format("Malformed signature blob of {0} bytes at offset {1}.", data == null ? 0 : data.Length, position))
        {
            this.Position = position;
        }

        /// <summary>
        /// Gets the offset in the blob at which reading failed.
        /// </summary>
        public int Position { get; private set; }
    }
}

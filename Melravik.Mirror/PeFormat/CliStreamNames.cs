/*
 * Exposes the five metadata stream names as constants taken from Cor20StreamHdr, so both types
 * always hold the same values.
 */
namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Names of the CLI metadata streams (ECMA-335 II.24.2.2).
    /// </summary>
    public static class CliStreamNames
    {
        /// <summary>
        /// GetStreamHeader compares names with ==, so a match must be exact, case included.
        /// </summary>
        public const string MetadataStreamName = Cor20StreamHdr.MetadataStreamName;
        public const string StringStreamName = Cor20StreamHdr.StringStreamName;
        public const string UserStringStreamName = Cor20StreamHdr.UserStringStreamName;
        public const string GuidStreamName = Cor20StreamHdr.GuidStreamName;
        public const string BlobStreamName = Cor20StreamHdr.BlobStreamName;
    }
}

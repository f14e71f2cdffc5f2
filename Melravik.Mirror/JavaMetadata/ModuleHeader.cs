/*
 * Holds the leading header values: magic number, version and constant pool count.
 */
using System;

namespace Melravik.Mirror.JavaMetadata
{
    internal class ModuleHeader
    {
        public uint Magic { get; private set; }

        public Version Version { get; private set; }

        public short ConstantPoolCount { get; private set; }

        /// <summary>
        /// The magic number that a Java class file begins with.
        /// </summary>
        internal const uint ValidMagic = 0xCAFEBABE;
    }
}

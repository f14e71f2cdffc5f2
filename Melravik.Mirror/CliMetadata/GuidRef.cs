using System;
using System.ComponentModel;

namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// Represents a GUID or a reference to a GUID stored in the GUID stream.
    /// </summary>
    [TypeConverter(typeof(GuidRefConverter))]
    public struct GuidRef
    {
        #region Public Properties

        /// <summary>
        /// Gets the heap index where the value pointed to is stored.
        /// </summary>
        public int HeapIndex { get; private set; }

        /// <summary>
        /// Gets the actual value.
        /// </summary>
        public Guid Guid { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GuidRef"/> structure.
        /// </summary>
        /// <param name="heapIndex">
        /// The index where the value is stored.
        /// </param>
        /// <param name="guid">
        /// The value.
        /// </param>
        public GuidRef(int heapIndex, Guid guid)
            : this()
        {
            // Both the index read from the table and the resolved value are kept, so a display can
            // show the raw index next to the GUID.
            HeapIndex = heapIndex;
            Guid = guid;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns>The GUID, in D format (that is, including hyphens).</returns>
        public override string ToString()
        {
            // With no format argument this gives the D format: 32 hex digits in groups of
            // 8-4-4-4-12, separated by hyphens.
            return Guid.ToString();
        }

        #endregion
    }
}

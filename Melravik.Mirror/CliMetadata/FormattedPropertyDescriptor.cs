namespace Melravik.Mirror.CliMetadata
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Represents a base class for formatted property descriptors (i.e., a shortened field descriptors).
    /// </summary>
    internal abstract class FormattedPropertyDescriptor : MetadataRowPropertyDescriptor
    {
        /// <summary>
        /// Holds the unformatted descriptor this one wraps, so callers can still reach the raw row
        /// value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MetadataRowPropertyDescriptor baseMetadataDescriptor;

        /// <summary>
        /// Initialises a new instance of the <see cref="FormattedPropertyDescriptor"/> class. 
        /// </summary>
        public FormattedPropertyDescriptor(MetadataRowPropertyDescriptor baseMetadataDescriptor)
            : base(baseMetadataDescriptor.BaseDescriptor, baseMetadataDescriptor.Container)
        {
            // This check runs only after the base constructor call, which already dereferences the
            // argument; a null argument therefore fails there with a NullReferenceException and
            // this line is not reached.
            if (baseMetadataDescriptor == null)
                throw new ArgumentNullException("baseMetadataDescriptor");

            // Stored after the base has been initialised from the same descriptor's BaseDescriptor
            // and Container.
            this.BaseMetadataDescriptor = baseMetadataDescriptor;
        }

        /// <inheritdoc />
        public override String DisplayName
        {
            get 
            { 
                // The suffix separates this entry from the raw one with the same base name when
                // both are listed side by side, for example "Flags" and "Flags (formatted)".
                return base.DisplayName + " (formatted)"; 
            }
        }

        /// <summary>
        /// Gets the base metadata descriptor.
        /// </summary>
        public MetadataRowPropertyDescriptor BaseMetadataDescriptor { get => baseMetadataDescriptor; private set => baseMetadataDescriptor = value; }
    }
}

/*
 * Pairs a heap index with its owning metadata container, as a base for subclasses; both values are
 * set only by the protected constructor and stay fixed afterward.
 */
using System;
using System.Diagnostics;

namespace Melravik.Mirror.CliMetadata
{
    public class DataRef
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int heapIndex;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MetadataContainer container;


        public int HeapIndex
        {
            get => this.heapIndex;

            private set
            {
                this.heapIndex = value;
            }
        }

        public MetadataContainer Container
        {
            get => this.container;
            private set
            {
                this.container = value;
            }
        }

        protected DataRef(int heapIndex, MetadataContainer container)
        {
            // A null container is rejected before either property is set; the index itself goes
            // unchecked.
            if (container == null)
                throw new ArgumentNullException("container");

            Container = container;
            HeapIndex = heapIndex;
        }
    }
}

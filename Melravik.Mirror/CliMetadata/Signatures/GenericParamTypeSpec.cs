namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// A generic parameter in a signature (VAR or MVAR), named by its position.
    /// </summary>
    internal abstract class GenericParamTypeSpec : TypeSpec
    {
        protected GenericParamTypeSpec(int index)
        {
            this.Index = index;
        }

        /// <summary>
        /// Gets the zero-based position of the parameter in its owner's generic parameter list.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// A generic parameter leaves its type to the context.
        /// </summary>
        public override bool IsComplete
        {
            get { return false; }
        }
    }
}

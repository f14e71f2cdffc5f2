/*
 * Abstract TypeSpec built around another TypeSpec, held as BaseType. Its completeness depends
 * entirely on that wrapped spec.
 */
using System;
using System.Diagnostics;

namespace Melravik.Mirror.CliMetadata.Signatures
{
    internal abstract class SyntheticTypeSpec : TypeSpec
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeSpec baseType;

        protected SyntheticTypeSpec(TypeSpec baseType)
        {
            if (baseType == null) throw new ArgumentNullException("baseType");
            this.BaseType = baseType;
        }

        public TypeSpec BaseType
        {
            get => this.baseType;
            private set => this.baseType = value;
        }

        public override bool IsComplete
        {
            get
            {
                // The constructor rejects null and the setter is private, so this is true exactly
                // when the wrapped spec reports complete.
                var complete = this.BaseType != null && this.BaseType.IsComplete;
                return complete;
            }
        }
    }
}

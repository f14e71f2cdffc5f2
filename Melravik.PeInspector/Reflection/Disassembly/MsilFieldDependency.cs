/*
 * Records that IL uses a field, keeping the field's module and metadata token, the kind of use and
 * the IL offset. FromField builds one from a FieldInfo by reading its own module and token, so the
 * dependency holds no FieldInfo.
 */
using System;
using System.Reflection;

namespace Melravik.PeInspector.Reflection.Disassembly
{
    /// <summary>
    /// A dependency on a field definition: read, written or its address taken.
    /// </summary>
    public class MsilFieldDependency : MsilMemberDependency
    {
        public MsilFieldDependency(Module targetModule, int metadataToken, MsilVariableReferenceType usage, int offset)
            : base(targetModule, metadataToken, offset)
        {
            Usage = usage;
        }

        public MsilVariableReferenceType Usage { get; private set; }

        public static MsilFieldDependency FromField(FieldInfo field, MsilVariableReferenceType usage, int offset)
        {
            if (field == null)
                throw new ArgumentNullException("field");

            // The field's own module is taken, not the caller's, so the token is read in the
            // module whose metadata defines the field.
            return new MsilFieldDependency(field.Module, field.MetadataToken, usage, offset);
        }
    }
}

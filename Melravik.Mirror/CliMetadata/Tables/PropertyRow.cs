/*
 * Holds one Property metadata table row as flags, a name reference and a type signature reference,
 * each a plain field behind a get/set property.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata.Tables
{
    public class PropertyRow : MetadataRow
    {
        private PropertyAttributes flags;
        /// <summary>
        /// The attribute ties the flags column to a 16-bit integer.
        /// </summary>
        [ConstantField(typeof(Int16))]
        public PropertyAttributes Flags { get { return flags; } set { flags = value; } }

        private StringRef name;
        public StringRef Name { get { return name; } set { name = value; } }

        private SignatureRef type;
        /// <summary>
        /// The attribute marks this signature as a property signature.
        /// </summary>
        [Signature(SignatureKind.Property)]
        public SignatureRef Type { get { return type; } set { type = value; } }
    }
}

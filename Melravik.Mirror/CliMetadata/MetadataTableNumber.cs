/*
 * Numbers the metadata tables by their position in the table stream, which is also the table byte
 * of a token. The values run from 0x00 to 0x2C with no gaps.
 */
namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The metadata tables by number (ECMA-335 II.22); the number is the high byte of a token.
    /// </summary>
    public enum MetadataTableNumber
    {
        Module = 0x00,
        TypeRef = 0x01,
        TypeDef = 0x02,
        FieldPtr = 0x03,
        Field = 0x04,
        MethodPtr = 0x05,
        MethodDef = 0x06,
        ParamPtr = 0x07,
        Param = 0x08,
        InterfaceImpl = 0x09,
        MemberRef = 0x0A,
        Constant = 0x0B,
        CustomAttribute = 0x0C,
        FieldMarshal = 0x0D,
        /// <summary>
        /// The names here are table names: DeclSecurity at 0x0E and StandAloneSig at 0x11 are the
        /// tables that the Permission and Signature members of MetadataTokenType point into.
        /// </summary>
        DeclSecurity = 0x0E,
        ClassLayout = 0x0F,
        FieldLayout = 0x10,
        StandAloneSig = 0x11,
        EventMap = 0x12,
        EventPtr = 0x13,
        Event = 0x14,
        PropertyMap = 0x15,
        PropertyPtr = 0x16,
        Property = 0x17,
        MethodSemantics = 0x18,
        MethodImpl = 0x19,
        ModuleRef = 0x1A,
        TypeSpec = 0x1B,
        ImplMap = 0x1C,
        FieldRva = 0x1D,
        EncLog = 0x1E,
        EncMap = 0x1F,
        Assembly = 0x20,
        AssemblyProcessor = 0x21,
        AssemblyOS = 0x22,
        AssemblyRef = 0x23,
        AssemblyRefProcessor = 0x24,
        AssemblyRefOS = 0x25,
        File = 0x26,
        ExportedType = 0x27,
        ManifestResource = 0x28,
        NestedClass = 0x29,
        GenericParam = 0x2A,
        MethodSpec = 0x2B,
        /// <summary>
        /// This is the highest number, so an array indexed by table number needs 0x2D entries.
        /// </summary>
        GenericParamConstraint = 0x2C
    }
}

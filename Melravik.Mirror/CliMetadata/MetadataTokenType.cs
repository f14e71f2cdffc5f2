namespace Melravik.Mirror.CliMetadata
{
    /// <summary>
    /// The high byte of a metadata token, which names the table (or heap) the token points into.
    /// </summary>
    public enum MetadataTokenType : uint
    {
        Module = 0x00000000,
        TypeRef = 0x01000000,
        TypeDef = 0x02000000,
        Field = 0x04000000,
        MethodDef = 0x06000000,
        Param = 0x08000000,
        InterfaceImpl = 0x09000000,
        MemberRef = 0x0A000000,
        CustomAttribute = 0x0C000000,
        Permission = 0x0E000000,
        Signature = 0x11000000,
        Event = 0x14000000,
        Property = 0x17000000,
        ModuleRef = 0x1A000000,
        TypeSpec = 0x1B000000,
        Assembly = 0x20000000,
        AssemblyRef = 0x23000000,
        File = 0x26000000,
        ExportedType = 0x27000000,
        ManifestResource = 0x28000000,
        GenericParam = 0x2A000000,
        MethodSpec = 0x2B000000,
        GenericParamConstraint = 0x2C000000,
        String = 0x70000000
    }
}

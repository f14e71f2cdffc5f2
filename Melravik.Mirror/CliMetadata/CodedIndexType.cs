/*
 * Lists the coded index kinds of CLI metadata tables, with Unknown as the zero value ahead of
 * them.
 */
namespace Melravik.Mirror.CliMetadata
{
    public enum CodedIndexType
    {
        Unknown,
        TypeDefOrRef,
        HasConstant,
        HasCustomAttribute,
        HasFieldMarshal,
        HasDeclSecurity,
        MemberRefParent,
        HasSemantics,
        MethodDefOrRef,
        MemberForwarded,
        Implementation,
        CustomAttributeType,
        ResolutionScope,
        TypeOrMethodDef
    }
}

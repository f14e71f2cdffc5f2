/*
 * Base for a type with no metadata row of its own, built around an element type: token 0, no base
 * type, no generic arguments, non-public attributes, and the namespace borrowed from the element
 * type.
 */
using System;

namespace Melravik.Mirror.CliMetadata
{
  abstract class CliSyntheticType : CliTypeBase
  {
    private Type _elementType;

    internal CliSyntheticType(CliMemberBasicInfo basicInfo, Type elementType)
      : base(basicInfo)
    {
      _elementType = elementType;
    }

    public override int MetadataToken { get { return 0; } }
    public override Type BaseType { get { return null; } }
    public override Type[] GetGenericArguments() { return Type.EmptyTypes; }
    protected override System.Reflection.TypeAttributes GetAttributeFlagsImpl() { return System.Reflection.TypeAttributes.NotPublic; }
    /// <summary>
    /// Reads through the element type, which the constructor does not check for null.
    /// </summary>
    public override string Namespace { get { return _elementType.Namespace; } }
    protected override bool HasElementTypeImpl() { return true; }
    public override Type GetElementType() { return _elementType; }
  }
}

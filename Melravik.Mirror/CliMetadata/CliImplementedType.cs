/*
 * Models a type that has its own type-definition row, getting its interfaces, members and custom
 * attributes by querying CliModule (or the module in basicInfo) with this type. The interface list
 * is built once, on first request, from the declared interfaces followed by the base type's, and
 * that cached array is returned afterwards. Member lists come through the Load overrides, each
 * passing this type to the matching CliModule query. Matches lets a Type be compared by metadata
 * token and module.
 */
using Melravik.Mirror.CliMetadata.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
  abstract class CliImplementedType : CliTypeBase, IMatchable<Type>, IMatchable
  {
    Lazy<Type[]> _interfaces;

    internal abstract TypeDefRow TypeDefRow { get; }

    protected CliImplementedType(CliMemberBasicInfo basicInfo)
      : base(basicInfo)
    {
      // Lazy defers the module query and base-type walk until the first GetInterfaces call; the
      // default Lazy mode runs LoadInterfaces at most once even with concurrent callers.
      _interfaces = new Lazy<Type[]>(LoadInterfaces);
    }

    public override Type GetInterface(String name, bool ignoreCase)
    {
      var interfaces = GetInterfaces();
      var comparison = ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
      // SingleOrDefault gives null when no name matches and throws InvalidOperationException when
      // two interfaces share a name.
      return interfaces.Where(t => String.Equals(name, t.Name, comparison)).SingleOrDefault();
    }

    /// <summary>
    /// The interfaces the type declares, then those of its base types, as runtime reflection lists them.
    /// </summary>
    private Type[] LoadInterfaces()
    {
      var interfaces = CliModule.QueryInterfacesForTypeDef(this);
      var baseType = BaseType;
      // With no base type, the declared list is returned as queried, without the duplicate
      // filtering below.
      if (baseType == null)
        return interfaces;
      // Distinct keeps the first occurrence, so declared interfaces stay ahead of inherited ones.
      return interfaces.Concat(baseType.GetInterfaces()).Distinct<Type>(MemberEqualityComparer.Instance).ToArray();
    }

    public override Type[] GetInterfaces()
    {
      return _interfaces.Value;
    }

    public override InterfaceMapping GetInterfaceMap(Type interfaceType)
    {
      return CliModule.QueryInterfaceMap(this, interfaceType);
    }

    protected override MethodBase[] LoadDeclaredMethods()
    {
      var genericArgs = GetGenericArguments();
      return CliModule.QueryMethodsForTypeDef(this, this);
    }

    protected override EventInfo[] LoadDeclaredEvents()
    {
      return CliModule.QueryEventsForTypeDef(this, this);
    }

    protected override FieldInfo[] LoadDeclaredFields()
    {
      return CliModule.QueryFieldsForTypeDef(this, this);
    }

    protected override PropertyInfo[] LoadDeclaredProperties()
    {
      return CliModule.QueryPropertiesForTypeDef(this, this);
    }

    protected override Type[] LoadDeclaredNestedTypes()
    {
      return CliModule.QueryNestedTypesForTypeDef(this, this);
    }

    private IList<CustomAttributeData> LoadCustomAttributeData()
    {
      // Unlike interfaces, attribute data is not cached; every call queries the module again.
      return basicInfo.module.GetCustomAttributesFor(this.MetadataToken);
    }

    public override IList<CustomAttributeData> GetCustomAttributesData()
    {
      return LoadCustomAttributeData();
    }

    public bool Matches(Type other)
    {
      // Both token and module must agree, since the same token can name different types in
      // different modules; null gives false.
      var result = other != null && other.MetadataToken == MetadataToken && other.Module == Module;  
      return result;
    }
    public bool Matches(Object obj)
    {
      // A non-Type object becomes null through the cast and so gives false.
      return Matches(obj as Type);
    }
  }
}

/*
 * Presents a property row from CLI metadata as a System.Reflection.PropertyInfo. Name, flags,
 * token and type come from the row, its parsed signature and the shared member info. Accessors are
 * found through the module's method-semantics query. Value access and instantiated custom
 * attributes throw NotSupportedException, while attribute data and IsDefined are answered by the
 * module. Reflect maps the property to a runtime PropertyInfo by matching metadata tokens.
 */
using Melravik.Mirror.CliMetadata.Signatures;
using Melravik.Mirror.CliMetadata.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace Melravik.Mirror.CliMetadata
{
  internal class CliPropertyInfo : PropertyInfo, ISemanticWrapper
  {
    PropertyRow      _propertyRow;
    PropertySignature _signature;
    CliMemberBasicInfo basicInfo;

    public CliPropertyInfo(PropertyRow propertyRow, CliMemberBasicInfo basicInfo)
    {
      _propertyRow = propertyRow;
      // The signature blob is parsed once here; the cast throws InvalidCastException if the module
      // returns a different signature kind.
      _signature = (PropertySignature)basicInfo.module.GetSignature(_propertyRow.Type);
      this.basicInfo = basicInfo;
    }

    private IList<CustomAttributeData> LoadCustomAttributeData() =>
        basicInfo.module.GetCustomAttributesFor(MetadataToken);

    public override IList<CustomAttributeData> GetCustomAttributesData() =>
        LoadCustomAttributeData();

    public override int MetadataToken => basicInfo.token;

    public override Module Module => basicInfo.module;

    public override MemberTypes MemberType => MemberTypes.Property;

    public override PropertyAttributes Attributes => _propertyRow.Flags;

    /// <summary>
    /// Passing true makes a non-public getter count, so CanRead does not depend on accessor
    /// visibility.
    /// </summary>
    public override bool CanRead => GetGetMethod(true) != null;

    public override bool CanWrite => GetSetMethod(true) != null;

    /// <summary>
    /// The getter comes before the setter; the array is empty when neither accessor matches the
    /// nonPublic filter.
    /// </summary>
    public override MethodInfo[] GetAccessors(bool nonPublic)
    {
      MethodInfo get = GetGetMethod(nonPublic);
      MethodInfo set = GetSetMethod(nonPublic);

      List<MethodInfo> methodInfoList = new List<MethodInfo>();

      if (get != null) { methodInfoList.Add(get); }
      if (set != null) { methodInfoList.Add(set); }

      return methodInfoList.ToArray();
    }

    /// <summary>
    /// Only the first matching method is used, and null is returned when the query yields none.
    /// </summary>
    private MethodInfo GetSemanticMethod(MethodSemanticsAttributes semantics, bool nonPublic) =>
      (from method in basicInfo.module.QuerySemanticMethods(MetadataToken, DeclaringType, ReflectedType, semantics, nonPublic)
       select method).FirstOrDefault();

    public IEnumerable<MethodInfo> GetSemanticMethods() =>
      from method in basicInfo.module.QuerySemanticMethods(MetadataToken, DeclaringType, ReflectedType) 
      select method;

    public override MethodInfo GetGetMethod(bool nonPublic) =>
      GetSemanticMethod(MethodSemanticsAttributes.Getter, nonPublic);

    /// <summary>
    /// A getter's parameters are exactly the index parameters, so it is preferred when present.
    /// </summary>
    public override ParameterInfo[] GetIndexParameters()
    {
      MethodInfo get = GetGetMethod(true);

      if (get != null)
      {
        return get.GetParameters();
      }

      MethodInfo set = GetSetMethod(true);

      if (set != null)
      {
        // A setter takes the index parameters followed by the value, so the last one is dropped:
        // for this[int i, string s] the setter has 3 parameters and the first 2 are copied.
        ParameterInfo[] setParams = set.GetParameters();

        if (setParams.Length > 0)
        {
          ParameterInfo[] getParams = new ParameterInfo[setParams.Length - 1];
          Array.Copy(setParams, 0, getParams, 0, getParams.Length);

          return getParams;
        }
      }

      return new ParameterInfo[0];
    }

    public override MethodInfo GetSetMethod(bool nonPublic) =>
      GetSemanticMethod(MethodSemanticsAttributes.Setter, nonPublic);

    public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Type parameters in the signature are bound to the declaring type's generic arguments;
    /// Type.EmptyTypes fills the method-level slot.
    /// </summary>
    public override Type PropertyType => _signature.PropertyType.ResolveType(basicInfo.module, true, DeclaringType.GetGenericArguments(), Type.EmptyTypes);

    public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    public override Type DeclaringType => basicInfo.declaringType;

    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
    {
      throw new NotSupportedException();
    }

    public override object[] GetCustomAttributes(bool inherit)
    {
      throw new NotSupportedException();
    }

    public override bool IsDefined(Type attributeType, bool inherit) =>
      basicInfo.module.IsAttributeDefinedOn(MetadataToken, attributeType, inherit);

    public override string Name => basicInfo.module.Metadata.GetString(_propertyRow.Name);

    public override Type ReflectedType => basicInfo.reflectedType;

    public PropertyInfo Reflect()
    {
      // The result is null when no runtime property carries the same token.
      Type declaringType = CliReflector.Reflect(DeclaringType);

      // The lookup is by metadata token among the declared static and instance, public and
      // non-public members, so properties sharing this name are told apart.
      PropertyInfo property = declaringType.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
        .FirstOrDefault(p => p.MetadataToken == MetadataToken);

      return property;
    }
  }
}

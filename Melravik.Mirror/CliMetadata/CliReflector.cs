using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
  /// <summary>
  /// Provides extension methods to allow code to convert "Cli" versions of reflection objects into their native versions.
  /// </summary>
  public static class CliReflector
  {

    /// <summary>
    /// Returns the runtime Type for a CliType; any other Type is passed through as given.
    /// </summary>
    public static Type Reflect(this Type type)
    {
      if (type is CliType) return ((CliType)type).Reflect();
      return type;
    }

    public static Object Reflect(this CustomAttributeData attributeData, Type systemType)
    {
      if (systemType == null) throw new ArgumentNullException("systemType");

      var systemTypeCtors = systemType.GetConstructors();
      // The constructor is matched by metadata token alone, so systemType must be the runtime type
      // loaded from the same module the attribute data was read from.
      var ctor = systemTypeCtors.FirstOrDefault(c => c.MetadataToken == attributeData.Constructor.MetadataToken);
      if (ctor == null) throw new MissingMethodException("The attribute constructor is missing.");

      // Arguments are passed in declaration order; ctor.Invoke throws if their count or types do
      // not fit the chosen constructor.
      var ctorParams = attributeData.ConstructorArguments.Select(ReflectValue).ToArray();
      var instance = ctor.Invoke(ctorParams);
      var attributeType = ctor.DeclaringType;

      foreach (var arg in attributeData.NamedArguments)
      {
        // Named arguments name Cli members, so each is first turned into its runtime counterpart
        // before its value is set on the instance.
        var member = arg.MemberInfo.Reflect();
        // A named argument whose member reflects to neither a field nor a property is left unset
        // without any error.
        if (member is FieldInfo)
        {
          ((FieldInfo)member).SetValue(instance, ReflectValue(arg.TypedValue));
        }
        else if (member is PropertyInfo)
        {
          ((PropertyInfo)member).SetValue(instance, ReflectValue(arg.TypedValue), null);
        }
      }

      return instance;
    }

    /// <summary>
    /// Returns the argument's value; an array, which attribute data holds as a list of typed
    /// elements, is made again as an array of the runtime element type.
    /// </summary>
    static object ReflectValue(CustomAttributeTypedArgument argument)
    {
      var elements = argument.Value as IList<CustomAttributeTypedArgument>;
      if (elements == null) return argument.Value;
      var array = Array.CreateInstance(argument.ArgumentType.GetElementType().Reflect(), elements.Count);
      for (int i = 0; i < elements.Count; i++) array.SetValue(ReflectValue(elements[i]), i);
      return array;
    }

    public static Assembly Reflect(this Assembly assembly)
    {
      if (assembly is CliAssembly) return ((CliAssembly)assembly).Reflect();
      return assembly;
    }

    public static ConstructorInfo Reflect(this ConstructorInfo constructor)
    {
      if (constructor is CliConstructorInfo) return ((CliConstructorInfo)constructor).Reflect();    
      return constructor;
    }

    /// <summary>
    /// Returns the runtime method with the same token on the runtime declaring type; instances of
    /// generic methods are made from the runtime definition.
    /// </summary>
    public static MethodInfo Reflect(this MethodInfo method)
    {
      if (!(method is CliMethodInfoBase)) return method;
      MethodInfo definition = method.IsGenericMethod ? method.GetGenericMethodDefinition() : method;
      MethodInfo runtimeMethod = Reflect(method.DeclaringType)
        .GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
        .First(m => m.MetadataToken == definition.MetadataToken);
      return method.IsGenericMethodDefinition || !method.IsGenericMethod ? runtimeMethod : runtimeMethod.MakeGenericMethod(method.GetGenericArguments().Select(Reflect).ToArray());
    }

    /// <summary>
    /// Returns the runtime event of the same name on the runtime declaring type.
    /// </summary>
    public static EventInfo Reflect(this EventInfo eventInfo)
    {
      if (!(eventInfo is CliEventInfo)) return eventInfo;
      return Reflect(eventInfo.DeclaringType).GetEvent(eventInfo.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    }

    public static MemberInfo Reflect(this MemberInfo member)
    {
      if (member is CliType) return ((CliType)member).Reflect();
      if (member is CliConstructorInfo) return ((CliConstructorInfo)member).Reflect();
      if (member is CliPropertyInfo) return ((CliPropertyInfo)member).Reflect();
      if (member is CliFieldInfo) return ((CliFieldInfo)member).Reflect();
      // Methods and events go through other Reflect overloads rather than a Reflect member on the
      // Cli type itself (the MethodInfo and EventInfo overloads, not this one).
      if (member is CliMethodInfoBase) return Reflect((MethodInfo)member);
      if (member is CliEventInfo) return Reflect((EventInfo)member);
      return member;
    }
  }
}

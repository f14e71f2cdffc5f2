/*
 * Maps runtime reflection objects to their counterparts in a mirror load context by reloading the
 * assembly from its file and looking members up again there. A module is found by its scope name
 * in the mirrored assembly. Any other member is resolved by metadata token in the mirrored module,
 * with its generic arguments carried over. The interfaces list extra operations on mirrored
 * modules, assemblies, methods and fields.
 */
using System;
using System.Reflection;

namespace Melravik.Mirror.CliMetadata
{
    public static class MirrorExtensions
    {
        public static Assembly Mirror(this Assembly assembly, MirrorLoadContext loadContext = null)
        {
            if (loadContext == null)
            {
                loadContext = MirrorLoadContext.DefaultLoadContext;
            }
            
            return loadContext.LoadAssemblyFile(assembly.Location);
        }

        public static Module Mirror(this Module module, MirrorLoadContext loadContext = null)
        {
            Assembly asm = module.Assembly.Mirror(loadContext);
            return asm.GetModule(module.ScopeName);
        }

        public static TMember Mirror<TMember>(this TMember member, MirrorLoadContext loadContext = null) where TMember: MemberInfo
        {
            Type[] typeGenericArgs = new Type[0];
            Type[] methodGenericArgs = new Type[0];

            Module module = member.Module.Mirror(loadContext);

            Type type = member as Type;
            if (type != null)
            {
                // Byref, pointer and array types are rebuilt around their mirrored element type
                // instead of being resolved by token. A nested shape such as int[]* recurses:
                // first the pointer, then the array, then int.
                if (type.IsByRef)
                {
                    return (TMember)(object)type.GetElementType().Mirror(loadContext).MakeByRefType();
                }

                if (type.IsPointer)
                {
                    return (TMember)(object)type.GetElementType().Mirror(loadContext).MakePointerType();
                }

                if (type.IsArray)
                {
                    // A mirrored array of rank one is a vector (see CliArrayType), so passing the
                    // rank keeps a one-dimensional array as a vector.
                    return (TMember)(object)type.GetElementType().Mirror(loadContext).MakeArrayType(type.GetArrayRank());
                }
                
                // These arguments become the generic context for resolving the token; a
                // non-generic type gives an empty array.
                typeGenericArgs = type.GetGenericArguments();
            }
            else
            {
                MethodInfo method = member as MethodInfo;

                if (method != null)
                {
                    if (method.IsGenericMethod)
                    {
                        methodGenericArgs = method.GetGenericArguments();
                    }

                    // The declaring type supplies the type-level generic context, and a global
                    // method with no declaring type keeps the empty array.
                    if (method.DeclaringType != null)
                    {
                        typeGenericArgs = method.DeclaringType.GetGenericArguments();
                    }
                }
            }

            // Members other than types and methods, such as fields, resolve with empty generic
            // contexts. The cast throws InvalidCastException if the resolved member is not a
            // TMember.
            return (TMember)(object)module.ResolveMember(member.MetadataToken, typeGenericArgs, methodGenericArgs);
        }
    }

    public interface IExtendedModuleInfo : IHaveMetadata
    {
        Assembly ResolveAssemblyRef(int assemblyNumber);        
        int LookupTypeDefToken(string name, bool throwOnError);
        ModuleMemberReference ResolveTypeRefToken(int typeRefToken);
    }

    public interface IExtendedAssemblyInfo
    {
        ModuleMemberReference LookupTypeDefToken(string name, bool throwOnError);
        void Unload();
    }

    public interface IExtendedMethodInfo
    {
        uint Rva { get; }
        Ia32.NativeProcedureInfo GetNativeImplementation();
    }

    public interface IExtendedFieldInfo
    {
        uint Rva { get; }
        byte[] GetRawData();
    }
}

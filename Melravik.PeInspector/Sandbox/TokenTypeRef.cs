/*
 * Identifies a type by its assembly reference and metadata token, and resolves it by looking that
 * token up in the loaded assembly's manifest module.
 */
namespace Melravik.PeInspector.Sandbox {
  using System;
  using System.Reflection;

  [Serializable]
  public class TokenTypeRef : TypeRef {
    internal Int32 token;

    private TokenTypeRef() { }

    protected override Type Resolve(Assembly assembly) {
      return assembly.ManifestModule.ResolveType(this.token);
    }

    internal static TokenTypeRef FromType(Type type) {
      if (type == null) throw new ArgumentNullException("type");
      return new TokenTypeRef() {
        assemblyRef = AssemblyRef.FromAssembly(type.Assembly),
        token = type.MetadataToken
      };
    }
  }
}

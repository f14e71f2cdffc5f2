/*
 * A serializable type reference that is resolved in two steps: the assembly reference goes through
 * a load context, then the subclass finds the type in that assembly.
 */
namespace Melravik.PeInspector.Sandbox {
  using System;
  using System.Reflection;
  using Melravik.Mirror.CliMetadata;

  [Serializable]
  public abstract class TypeRef {
    internal AssemblyRef assemblyRef;

    protected abstract Type Resolve(Assembly assembly);

    internal Type Resolve(IAssemblyLoadContext loadContext) {
      if (loadContext == null) throw new ArgumentNullException("loadContext");
      var assembly = assemblyRef.Resolve(loadContext);
      var type = Resolve(assembly);
      return type;
    }
  }
}

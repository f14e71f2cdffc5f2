namespace Melravik.PeInspector.Sandbox {
  using System;

  /// <summary>
  /// Serializable handle to an object in the sandbox domain, passed between the domains: the
  /// sandbox object travels as a remoting proxy, its type as a ref to resolve in either domain.
  /// </summary>
  [Serializable]
  public class SandboxObjectRef {
    internal SandboxObject sandboxObject;
    internal TypeRef objectType;
  }
}

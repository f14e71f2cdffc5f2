namespace Melravik.PeInspector.Sandbox {
  /// <summary>
  /// What the client domain may ask of the sandbox domain. Only serializable refs and sandbox
  /// objects cross the boundary; types and members are resolved again on the sandbox side.
  /// </summary>
  internal interface IObjectSandbox {
    /// <summary>
    /// Creates an object of the type through its public parameterless constructor.
    /// </summary>
    SandboxObjectRef CreateObject(TypeRef typeRef);

    /// <summary>
    /// Converts text into a value of the type; the value is not kept in the sandbox's object list.
    /// </summary>
    SandboxObjectRef Parse(string text, TypeRef typeRef);

    /// <summary>
    /// Calls a method or constructor; returns null for a null or void result.
    /// </summary>
    SandboxObjectRef Invoke(MemberRef methodRef, SandboxObjectRef instanceRef, SandboxObjectRef[] arguments);

    /// <summary>
    /// Reads a field; a null instance reads a static field, and a null value returns null.
    /// </summary>
    SandboxObjectRef GetField(MemberRef fieldRef, SandboxObjectRef instanceRef);

    /// <summary>
    /// Recomputes and returns the text of the object.
    /// </summary>
    string RefreshText(SandboxObject obj);
  }
}

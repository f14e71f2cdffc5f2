namespace Melravik.PeInspector.Sandbox {
  using System;

  /// <summary>
  /// Holds one object inside the sandbox domain. It is marshalled by reference, so the client
  /// domain only ever sees a proxy and the object itself never leaves the sandbox.
  /// </summary>
  internal class SandboxObject : MarshalByRefObject {
    public SandboxObject(object obj) {
      Object = obj;
    }

    /// <summary>
    /// Gets the wrapped object; read only inside the sandbox domain.
    /// </summary>
    public object Object { get; private set; }

    /// <summary>
    /// Gets the text computed by the last call to <see cref="UpdateText"/>.
    /// </summary>
    public string ObjectText { get; private set; }

    /// <summary>
    /// Returns null so that the remoting lease never expires while the sandbox domain is loaded,
    /// as in <see cref="ObjectSandbox"/>.
    /// </summary>
    public override object InitializeLifetimeService() {
      return null;
    }

    /// <summary>
    /// Creates a serializable reference to this object; a null object has no type.
    /// </summary>
    public SandboxObjectRef CreateRef() {
      return new SandboxObjectRef() {
        sandboxObject = this,
        objectType = Object == null ? null : TokenTypeRef.FromType(Object.GetType())
      };
    }

    /// <summary>
    /// Recomputes <see cref="ObjectText"/> from the object's ToString.
    /// </summary>
    public void UpdateText() {
      ObjectText = Object == null ? null : Object.ToString();
    }
  }
}

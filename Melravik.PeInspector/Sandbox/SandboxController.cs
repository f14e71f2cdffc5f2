using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melravik.Mirror.CliMetadata;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// Client side of the object sandbox: owns the sandbox AppDomain, the proxy to its
  /// <see cref="ObjectSandbox"/>, and the controllers of the objects placed on the surface.
  /// </summary>
  internal class SandboxController
  {
    private AppDomain _domain;
    private List<SandboxObjectController> _objects;

    /// <summary>
    /// Creates the sandbox domain with the application's directory as its base, so that it can
    /// load this assembly and create the <see cref="ObjectSandbox"/> there.
    /// </summary>
    /// <param name="hostLoadContext">The host's load context, in which the types of returned objects are resolved.</param>
    internal SandboxController(IAssemblyLoadContext hostLoadContext)
    {
      if (hostLoadContext == null) throw new ArgumentNullException("hostLoadContext");
      LoadContext = hostLoadContext;
      _objects = new List<SandboxObjectController>();

      var setup = new AppDomainSetup() { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
      _domain = AppDomain.CreateDomain("Sandbox", null, setup);
      Sandbox = (IObjectSandbox)_domain.CreateInstanceAndUnwrap(
        typeof(ObjectSandbox).Assembly.FullName, typeof(ObjectSandbox).FullName);
    }

    /// <summary>
    /// Gets the host's load context.
    /// </summary>
    public IAssemblyLoadContext LoadContext { get; private set; }

    /// <summary>
    /// Gets the proxy to the sandbox in the sandbox domain.
    /// </summary>
    public IObjectSandbox Sandbox { get; private set; }

    /// <summary>
    /// Returns the stub followed by the lowest number from 1 up that no live object has as its
    /// name, e.g. "count1".
    /// </summary>
    public string GenerateName(string stub)
    {
      for (int i = 1; ; i++)
      {
        var name = stub + i;
        if (!_objects.Any(o => o.Name == name)) return name;
      }
    }

    /// <summary>
    /// Calls the method or constructor in the sandbox; a non-null result gets a controller with the
    /// given name. Since the call may change any object, every live object's text is invalidated.
    /// </summary>
    public SandboxObjectController Invoke(MethodBase method, SandboxObjectRef instance, SandboxObjectRef[] args, string resultName)
    {
      var resultRef = Sandbox.Invoke(MemberRef.FromMember(method), instance, args);
      var result = resultRef == null ? null : AddObject(resultRef, resultName);
      foreach (var obj in _objects)
      {
        obj.InvalidateText();
      }
      return result;
    }

    /// <summary>
    /// Reads the field in the sandbox; a non-null value gets a controller with the given name.
    /// </summary>
    public SandboxObjectController GetField(FieldInfo field, SandboxObjectRef instance, string name)
    {
      var valueRef = Sandbox.GetField(MemberRef.FromMember(field), instance);
      return valueRef == null ? null : AddObject(valueRef, name);
    }

    private SandboxObjectController AddObject(SandboxObjectRef objectRef, string name)
    {
      var obj = new SandboxObjectController(this, objectRef) { Name = name };
      _objects.Add(obj);
      return obj;
    }

    /// <summary>
    /// Converts text into a value of the type inside the sandbox, for a method argument.
    /// </summary>
    public SandboxObjectRef Parse(string text, Type type)
    {
      return Sandbox.Parse(text, TokenTypeRef.FromType(type));
    }

    /// <summary>
    /// Forgets the object and frees its name. The sandbox has no way to drop an object, so it
    /// lives on there until the domain is unloaded.
    /// </summary>
    public void Delete(SandboxObjectController obj)
    {
      _objects.Remove(obj);
    }

    /// <summary>
    /// Unloads the sandbox domain with every object in it.
    /// </summary>
    public void Unload()
    {
      AppDomain.Unload(_domain);
    }
  }
}

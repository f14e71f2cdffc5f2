using System;
namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// Wraps the client side information of a Sandbox object that is viwed from the primary AppDomain.
  /// </summary>
  internal class SandboxObjectController : NotifierObject
  {
    private SandboxController _sandbox;
    private string _name;

    /// <summary>
    /// Initializes a new instance of the <see cref="SandboxObjectController"/> class.
    /// </summary>
    /// <param name="sandbox">The <see cref="SandboxController"/> that this object will be attached to.</param>
    /// <param name="objectRef">The <see cref="SandboxObjectRef"/> that the controller will wrap.</param>
    internal SandboxObjectController(SandboxController sandbox, SandboxObjectRef objectRef)
    {
      // Both arguments are checked before any field is set, so a failed call leaves no half-built
      // controller.
      if (objectRef == null) throw new ArgumentNullException("objectRef");
      if (sandbox == null) throw new ArgumentNullException("sandbox");
      _sandbox = sandbox;

      // The type is resolved against the sandbox's load context, not the primary domain's loaded
      // types.
      ObjectType = objectRef.objectType.Resolve(sandbox.LoadContext);
      ObjectRef = objectRef;
    }

    /// <summary>
    /// Gets a reference to the <see cref="Type"/> of the object that this client-side object serves as a surrogate for.
    /// </summary>
    public Type ObjectType { get; private set; }

    /// <summary>
    /// Gets a reference to the <see cref="SandboxObjectRef"/>  that was cast to create this client-side surrogate object. 
    /// </summary>
    public SandboxObjectRef ObjectRef { get; private set; }

    /// <summary>
    /// Gets or sets the name assigned to the Sandbox object
    /// </summary>
    public string Name 
    {
      get
      {
        return _name;
      }
      
      set
      {
        // Events fire only on a real change, and strings compare by value, so setting the same
        // name twice raises nothing.
        if (_name != value)
        {
          // NameChanging runs while the old name is still stored. Handlers get the new value in
          // the event args.
          OnNameChanging(value);
          var oldValue = _name;
          _name = value;
          // NameChanged carries the old value and is raised before the generic PropertyChanged
          // notification.
          OnNameChanged(oldValue);
          OnPropertyChanged("Name");
        }
      }
    }

    /// <summary>
    /// Occurs before the value of the Name property has changed.
    /// </summary>
    public event EventHandler<ValueChangingEventArgs<String>> NameChanging;

    /// <summary>
    /// Provides  notification that the value of the Name property is about to change. 
    /// </summary>
    /// <param name="newValue">The new value of the Name property.</param>
    protected virtual void OnNameChanging(string newValue)
    {
      if (NameChanging != null)
        NameChanging(this, new ValueChangingEventArgs<String>(newValue));
    }

    /// <summary>
    /// Occurs after the value of the Name property has changed.
    /// </summary>
    public event EventHandler<ValueChangedEventArgs<String>> NameChanged;

    /// <summary>
    /// Provides notification that the value of the Name property has changed.
    /// </summary>
    /// <param name="oldValue">The old value of the Name property.</param>
    protected virtual void OnNameChanged(string oldValue)
    {
      if (NameChanged != null)
        NameChanged(this, new ValueChangedEventArgs<String>(oldValue));
    }


    /// <summary>
    /// Gets a string representation of the underlying Sandbox object.
    /// </summary>
    public string GetObjectText()
    {
      // Each call goes to the sandbox for fresh text. Nothing is cached here.
      var result = _sandbox.Sandbox.RefreshText(ObjectRef.sandboxObject);
      return result;
    }

    /// <summary>
    /// Marshal an event when the underlying text of our wrapped object has been updated.
    /// </summary>
    public event EventHandler TextInvalidated;

    /// <summary>
    /// This only raises the event. Subscribers must call GetObjectText to fetch the updated text.
    /// </summary>
    internal void InvalidateText()
    {
      if (TextInvalidated != null)
        TextInvalidated(this, EventArgs.Empty);
    }
  }
}

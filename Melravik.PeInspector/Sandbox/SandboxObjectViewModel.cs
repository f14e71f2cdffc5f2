using System;
using System.Windows;
using System.Windows.Input;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// An object on the sandbox surface: its controller, its place, its name and its text, which
  /// is read again whenever the sandbox says that it may have changed.
  /// </summary>
  internal class SandboxObjectViewModel : NotifierObject
  {
    private Point _location;

    internal SandboxObjectViewModel(SandboxViewModel owner, SandboxObjectController obj)
    {
      if (owner == null) throw new ArgumentNullException("owner");
      if (obj == null) throw new ArgumentNullException("obj");
      Object = obj;
      Object.TextInvalidated += (sender, e) => OnPropertyChanged("Text");
      Object.NameChanged += (sender, e) => OnPropertyChanged("Name");
      DeleteCommand = new DelegatedCommand(() => owner.DeleteObject(this));
    }

    public SandboxObjectController Object { get; private set; }

    /// <summary>
    /// The centre of the object on the surface.
    /// </summary>
    public Point Location
    {
      get { return _location; }
      set { _location = value; OnPropertyChanged("Location"); }
    }

    public string Name
    {
      get { return Object.Name; }
    }

    public string Text
    {
      get { return Object.GetObjectText(); }
    }

    public ICommand DeleteCommand { get; private set; }
  }
}

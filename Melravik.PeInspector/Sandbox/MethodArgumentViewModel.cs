using System;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// One argument row of the method parameters dialog: the text the user types is converted in
  /// the sandbox into a value of the parameter's type, or an existing sandbox object is chosen.
  /// </summary>
  internal class MethodArgumentViewModel : NotifierObject
  {
    private SandboxController _sandbox;
    private string _text;
    private bool _isParsing;
    private bool _isParsed;

    /// <summary>
    /// The name is null for the instance argument of a method.
    /// </summary>
    internal MethodArgumentViewModel(string name, Type parameterType, SandboxController sandbox)
    {
      if (parameterType == null) throw new ArgumentNullException("parameterType");
      if (sandbox == null) throw new ArgumentNullException("sandbox");
      Name = name;
      ParameterType = parameterType;
      _sandbox = sandbox;
    }

    public string Name { get; private set; }

    public Type ParameterType { get; private set; }

    /// <summary>
    /// Gets or sets the argument's text; setting it converts the text in the sandbox at once.
    /// </summary>
    public string Text
    {
      get { return _text; }
      set
      {
        if (_text != value)
        {
          _text = value;
          OnPropertyChanged("Text");
          Parse();
        }
      }
    }

    /// <summary>
    /// Parsing runs on the caller's thread, so IsParsedChanged is raised on the UI thread. Text
    /// that does not convert leaves the argument unparsed, with no value.
    /// </summary>
    private void Parse()
    {
      IsParsing = true;
      try
      {
        ParsedValue = _sandbox.Parse(_text, ParameterType);
        IsParsed = true;
      }
      catch (Exception)
      {
        ParsedValue = null;
        IsParsed = false;
      }
      finally
      {
        IsParsing = false;
      }
    }

    public bool IsParsing
    {
      get { return _isParsing; }
      private set
      {
        if (_isParsing != value)
        {
          _isParsing = value;
          OnPropertyChanged("IsParsing");
        }
      }
    }

    /// <summary>
    /// Gets whether <see cref="ParsedValue"/> holds the argument's value.
    /// </summary>
    public bool IsParsed
    {
      get { return _isParsed; }
      private set
      {
        if (_isParsed != value)
        {
          _isParsed = value;
          OnPropertyChanged("IsParsed");
          if (IsParsedChanged != null)
            IsParsedChanged(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Occurs when <see cref="IsParsed"/> changes.
    /// </summary>
    public event EventHandler IsParsedChanged;

    /// <summary>
    /// Gets the value passed for this argument; null while unparsed.
    /// </summary>
    public SandboxObjectRef ParsedValue { get; private set; }

    /// <summary>
    /// Uses an object already in the sandbox as the value: the text becomes its name and is not
    /// parsed. A null object clears the argument.
    /// </summary>
    public void SelectValue(SandboxObjectController value)
    {
      ParsedValue = value?.ObjectRef;
      _text = value?.Name;
      OnPropertyChanged("Text");
      IsParsed = value != null;
    }
  }
}

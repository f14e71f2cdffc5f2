using System;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// Carries the value a property had before it changed.
  /// </summary>
  public class ValueChangedEventArgs<T> : EventArgs
  {
    public ValueChangedEventArgs(T oldValue)
    {
      OldValue = oldValue;
    }

    /// <summary>
    /// Gets the value the property had before the change.
    /// </summary>
    public T OldValue { get; private set; }
  }
}

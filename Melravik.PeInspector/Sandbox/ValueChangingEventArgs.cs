using System;

namespace Melravik.PeInspector.Sandbox
{
  /// <summary>
  /// Carries the value a property is about to take.
  /// </summary>
  public class ValueChangingEventArgs<T> : EventArgs
  {
    public ValueChangingEventArgs(T newValue)
    {
      NewValue = newValue;
    }

    /// <summary>
    /// Gets the value the property will have after the change.
    /// </summary>
    public T NewValue { get; private set; }
  }
}

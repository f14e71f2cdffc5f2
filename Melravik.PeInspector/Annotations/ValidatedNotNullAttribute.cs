using System;

namespace Melravik.PeInspector.Annotations
{
    /// <summary>
    /// Marks a parameter that the method checks for null, so that code analysis treats it as not
    /// null afterwards. It has no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}

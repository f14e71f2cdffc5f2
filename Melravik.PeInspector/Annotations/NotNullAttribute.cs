using System;

namespace Melravik.PeInspector.Annotations
{
    /// <summary>
    /// Marks a value that is never null. For code analysis only; it has no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Delegate)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}

namespace Melravik.Lexical.Coding
{
    using System;

    /// <summary>
    /// Identifies a property as required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredPropertyAttribute : Attribute
    {
    }
}

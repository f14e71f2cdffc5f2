using System;
namespace Melravik.Mirror.CliMetadata
{
    #region ConstBlobAttribute

    /// <summary>
    /// Part of the Mirror reflection system - do not change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class ConstBlobAttribute : Attribute
    { }
    #endregion
    
    #region SecurityElementBlobAttribute
    /// <summary>
    /// Part of the Mirror reflection system - do not change.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class SecurityElementBlobAttribute : Attribute
    {
    }
    #endregion
}

using System;

namespace Melravik.PeInspector.Annotations
{
    /// <summary>
    /// The marked value may be null. For readers and analysis tools; it has no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The marked value is never null. For readers and analysis tools; it has no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// The method checks the marked argument for null and throws, so it is not null afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// States how the method's outputs follow from its inputs, e.g. "sourceAssembly:null => halt"
    /// (a null argument throws).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        public ContractAnnotationAttribute(string contract)
        {
            Contract = contract;
        }

        public string Contract { get; private set; }
    }
}

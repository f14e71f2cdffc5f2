using System;

namespace Melravik.PeInspector.Annotations
{
    /// <summary>
    /// States how a method's result depends on its arguments, e.g. "sourceAssembly:null =&gt; halt".
    /// For code analysis only; it has no behaviour.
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

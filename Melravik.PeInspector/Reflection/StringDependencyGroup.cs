using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Contract = System.Diagnostics.Contracts.Contract;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>Represents a string together with the members that reference it.</summary>
    internal class StringDependencyGroup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string stringValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IList<MethodBase> methods;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IList<FieldInfo> fields;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IList<FieldInfo> constants;

        public StringDependencyGroup(string str)
        {
            // A null string is rejected, so String is never null on any group.
            if (str is null) throw new System.ArgumentNullException(nameof(str));
            // Marks the null check above as the precondition for Code Contracts tooling.
            Contract.EndContractBlock();

            String = str;
            // Each group starts with its own empty lists. The setters are private and used only
            // here, so callers fill these lists in place rather than replace them.
            Methods = new List<MethodBase>();
            Fields = new List<FieldInfo>();
            Constants = new List<FieldInfo>();
        }

        /// <summary>Gets the string reference.</summary>
        public string String { get => stringValue; private set => stringValue = value; }

        /// <summary>Gets the methods that reference the string.</summary>
        public IList<MethodBase> Methods { get => methods; private set => methods = value; }

        /// <summary>Gets the fields that reference the string.</summary>
        public IList<System.Reflection.FieldInfo> Fields { get => fields; private set => fields = value; }

        /// <summary>Gets the constant fields that reference the string.</summary>
        public IList<System.Reflection.FieldInfo> Constants { get => constants; private set => constants = value; }
    }
}

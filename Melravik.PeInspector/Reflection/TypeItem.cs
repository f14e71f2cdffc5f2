using System.Diagnostics;
using Contract = System.Diagnostics.Contracts.Contract;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>Represents a type reflected from an assembly.</summary>
    internal class TypeItem : TypeMemberItem
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private System.Type itemType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private TypeKind kind;

        /// <summary>Initializes a new instance of the
        /// <see cref="TypeItem"/> class.</summary>
        /// <param name="type">The type.</param>
        /// <param name="viewInfo">Information about how to represent the item in the user interface.</param>
        /// <exception cref="System.ArgumentNullException">type</exception>
        /// <seealso cref="System.Type"/>
        /// <seealso cref="MemberViewInfo"/>
        public TypeItem(
            System.Type type,
            MemberViewInfo viewInfo)
            : base(type, viewInfo)
        {
            // This check runs only after base(type, viewInfo) has already received the type. It
            // guarantees that Type and Kind are never set from null.
            if (type is null) throw new System.ArgumentNullException(nameof(type));
            Contract.EndContractBlock();

            Type = type;
            // Kind is derived once here and stored, so later reads do not recompute it.
            Kind = type.Kind();
        }

        /// <summary>Gets the type.</summary>
        /// <value>The type.</value>
        public System.Type Type { get => itemType; private set => itemType = value; }

        /// <summary>Gets the type kind.</summary>
        /// <value>The type kind.</value>
        public TypeKind Kind { get => kind; private set => kind = value; }
    }
}

using System;
using System.Diagnostics;
using System.Reflection;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Describes a member assignment for a new object.
	/// </summary>
	public class MemberInitializer
	{
        /// <summary>
        /// Gets or sets the type member to which the value will be applied.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MemberInfo _member;

        /// <summary>
        /// Gets or sets the property instance member to which the value will be applied.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PropertyInfo _property;

        /// <summary>
        /// Gets or sets the field instance member to which the value will be applied.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FieldInfo _field;

        /// <summary>
        /// Gets or sets the expression whose outcome will be assigned to the member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Expression _value;

        /// <summary>
        /// Gets or sets the type member to which the value will be applied.
        /// </summary>
        public MemberInfo Member
        {
            get => _member;
            private set => _member = value;
        }

        /// <summary>
        /// Gets or sets the property instance member to which the value will be applied.
        /// </summary>
        public PropertyInfo Property
        {
            get => _property;
            private set => _property = value;
        }

        /// <summary>
        /// Gets or sets the field instance member to which the value will be applied.
        /// </summary>
        public FieldInfo Field
        {
            get => _field;
            private set => _field = value;
        }

        /// <summary>
        /// Gets or sets the expression whose outcome will be assigned to the member.
        /// </summary>
        public Expression Value
        {
            get => _value;
            private set => _value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberInitializer"/> class.
        /// </summary>
        /// <param name="property">The property member to be assigned.</param>
        /// <param name="value">The value to be assigned to the member.</param>
        public MemberInitializer(PropertyInfo property, Expression value)
        {
            if (property == null) {
				throw new ArgumentNullException("property");
			}

			if (value == null) {
				throw new ArgumentNullException("value");
			}

			Property = property;
			// Member always mirrors whichever of Property or Field was set; the other stays null,
			// so exactly one of the two is non-null.
			Member = property;
			Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemberInitializer"/> class.
        /// </summary>
        /// <param name="field">The field member to be assigned.</param>
        /// <param name="value">The value to be assigned to the member.</param>
        public MemberInitializer(FieldInfo field, Expression value)
        {
            if (field == null) {
				throw new ArgumentNullException("field");
			}

			if (value == null) {
				throw new ArgumentNullException("value");
			}

			Field = field;
			// As with the property constructor, Field and Member refer to the same object and
			// Property stays null.
			Member = field;
			Value = value;
        }
    }
}

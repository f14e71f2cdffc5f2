/*
 * Carries the details of a failed method lookup: the type searched, the method name, the binding
 * flags used and the rule elements whose parameters were to match. The message names only the type
 * and the method, and for instance methods it points to a missing 'this' parameter in the rule.
 * The constructor sets every property once through private setters, so the values do not change
 * after construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Melravik;
using Melravik.Lexical;
using Melravik.Lexical.Runtime;

namespace Melravik.Lexical.Grammar
{
	class MissingMethodException : Exception
	{
		#region Construction
		/// <summary>
		/// The message is built from implementingType.FullName and methodName; bindingFlags and
		/// elements are reachable only through the properties.
		/// </summary>
		public MissingMethodException(Type implementingType, string methodName, BindingFlags bindingFlags, IEnumerable<RuleElement> elements)
			: base(string.Format("The type {0} does not implement a method named {1} with the specified binding flags and parameters.  For instance methods, check that the rule includes a 'this' parameter.", implementingType.FullName, methodName))
		{
			// Null is rejected for the three reference arguments; bindingFlags is an enum value
			// and needs no check.
			if (implementingType == null) throw new ArgumentNullException("implementingType");
			if (methodName == null) throw new ArgumentNullException("methodName");
			if (elements == null) throw new ArgumentNullException("elements");

			this.ImplementingType = implementingType;
			this.MethodName = methodName;
			this.BindingFlags = bindingFlags;
			// The sequence is stored as passed, without being enumerated or copied here.
			this.Elements = elements;
		}
		#endregion

		#region Fields
		/// <summary>
		/// Value of property <see cref="ImplementingType"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Type FImplementingType;
		/// <summary>
		/// Value of property <see cref="MethodName"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string FMethodName;
		/// <summary>
		/// Value of property <see cref="BindingFlags"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private BindingFlags FBindingFlags;
		/// <summary>
		/// Value of property <see cref="Elements"/>.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IEnumerable<RuleElement> FElements;
		#endregion

		#region Properties
		public Type ImplementingType
		{
			get { return FImplementingType; }
			private set { FImplementingType = value; }
		}
		public string MethodName
		{
			get { return FMethodName; }
			private set { FMethodName = value; }
		}
		public BindingFlags BindingFlags
		{
			get { return FBindingFlags; }
			private set { FBindingFlags = value; }
		}
		public IEnumerable<RuleElement> Elements
		{
			get { return FElements; }
			private set { FElements = value; }
		}
		#endregion
	}
}

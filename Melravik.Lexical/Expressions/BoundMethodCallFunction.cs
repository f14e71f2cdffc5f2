using System;
using System.Reflection;
namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// A method call expression that invokes a method that has already been bound (e.g. it's not a virtual method).
	/// </summary>
	public class BoundMethodCallFunction
    : MethodCallFunction
	{
		#region Properties

		/// <summary>
		/// Gets the method.
		/// </summary>
		/// <value>The method.</value>
		public MethodInfo Method { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BoundMethodCallFunction"/> class.
		/// </summary>
		/// <remarks>If <paramref name="instance" /> is <c>null</c> and the method is an instance method, the receiver is the first argument of the call.</remarks>
		/// <param name="name">The name of the variable reference.</param>
		/// <param name="method">The method.</param>
		/// <param name="instance">The instance expression.</param>
		/// <param name="behavior">The behavior.</param>
		/// <exception cref="ArgumentNullException"><c>name == null</c> or <c>method == null</c></exception>
		public BoundMethodCallFunction(string name, MethodInfo method, Expression instance = null, MethodCallFunctionBehavior behavior = MethodCallFunctionBehavior.Default)
			: base (name, instance, behavior)
		{
			// Base-class construction runs first, so the name is validated before
			// the method is checked for null.
			ArgumentValidation.CheckNullArgument ("method", method);

			Method = method;
		}

		#endregion

		#region Methods

		public override int GetHashCode()
		{
			// Only the method and the behavior go into the hash, to stay consistent with Equals,
			// which ignores the name and the instance.
			int hash = Method.GetHashCode () ^ Behavior.GetHashCode();

			return hash;
		}

		public override bool Equals(object obj)
		{
			BoundMethodCallFunction other = obj as BoundMethodCallFunction;

			if (other == null)
				return false;

			// Two calls to the same method with the same behavior compare equal even when their
			// instance expressions differ.
			bool areEqual = other.Method == Method && other.Behavior == Behavior;

			return areEqual;
		}

		protected override MethodInfo DetermineMethod(Type instanceType, Type[] argumentTypes)
		{
			// The types of the instance and arguments are ignored; the bound method is used no
			// matter what the operands compile to.
			return Method;
		}

		#endregion
	}
}

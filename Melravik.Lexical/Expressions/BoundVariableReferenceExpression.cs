namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// A variable reference that resolves to an already-bound variable.
	/// </summary>
	/// <remarks>This class is intended for use with program generation tasks, not by people writing grammars.</remarks>
	public class BoundVariableReferenceExpression
    : VariableReferenceExpression
	{
		#region Properties

		/// <summary>
		/// Gets the variable associated with this reference.
		/// </summary>
		/// <value>The variable associated with this reference.</value>
		public Variable Variable { get; private set; }

		public override string VariableName
		{
			get
			{
				// The reported name always comes from the bound variable, never from a name parsed
				// out of a grammar.
				return this.Variable.Name;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BoundVariableReferenceExpression"/> class.
		/// </summary>
		/// <param name="variable">The variable being referenced.</param>
		/// <exception cref="ArgumentException"><c>variable == null</c></exception>
		public BoundVariableReferenceExpression(Variable variable)
		{
			ArgumentValidation.CheckNullArgument ("variable", variable);

			this.Variable = variable;
		}

		#endregion

		#region Methods

		public override bool Equals(object obj)
		{
			BoundVariableReferenceExpression other = obj as BoundVariableReferenceExpression;

			// Two references are equal when they refer to equal variables, matching GetHashCode,
			// which hashes only the variable.
			bool areEqual = other != null && this.Variable.Equals(other.Variable);

			return areEqual;
		}

		public override int GetHashCode()
		{
			return this.Variable.GetHashCode();
		}

		public override string ToString()
		{
			return VariableName;
		}

		protected override Variable DetermineVariable(IScope scope, out bool isRecursive)
		{
			// A bound reference is never reported as recursive, and the scope is not consulted.
			isRecursive = false;

			return this.Variable;
		}

		#endregion
	}
}

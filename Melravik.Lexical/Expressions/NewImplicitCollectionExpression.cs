using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
	/// <summary>
	/// Creates a new collection of an anonymous type and adds one or more elements to that collection.
	/// </summary>
	public class NewImplicitCollectionExpression
    : ParameterizedExpression
	{
		/// <summary>
		/// Gets expression defining the constructor bind to construct the empty collection.
		/// </summary>
		/// <value>The expression defining the constructor bind to construct the empty collection.</value>
		public NewObjectExpression NewObjectExpression { get; private set; }

		/// <summary>
		/// Gets method to call on the instance created for each of the given <see cref="ParameterizedExpression.Arguments"/>.
		/// </summary>
		/// <value>The method to call on the instance created for each of the given <see cref="ParameterizedExpression.Arguments"/>.</value>
		public MethodInfo AddMethod { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="NewImplicitCollectionExpression"/> class.
		/// </summary>
		/// <param name="newObjectExpression">The new object expression.</param>
		/// <param name="arguments">The arguments.</param>
		/// <param name="addMethod">The add method.</param>
		public NewImplicitCollectionExpression(NewObjectExpression newObjectExpression, IList<Expression> arguments, MethodInfo addMethod)
			: base (arguments)
		{
			if (newObjectExpression == null)
				throw new ArgumentNullException ("newObjectExpression");

			if (addMethod == null)
				throw new ArgumentNullException ("addMethod");

			NewObjectExpression = newObjectExpression;
			AddMethod = addMethod;
		}

		/// <summary>
		/// Evaluates the expression at runtime, returning the value resulting from its intended result.
		/// </summary>
		/// <returns>The value that is the result of the expression.</returns>
		public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
		{
			// The collection is created before any element is evaluated, so a failure in the
			// constructor stops the work before any argument is evaluated.
			ExpressionResult instanceResult = context.ExecuteSubexpression(NewObjectExpression);

			// When only type information is wanted, the result of creating the collection is
			// enough, and no elements are evaluated or added.
			if (context.Options.HasFlag (EvaluationOptions.TypeInfoOnly))
				return instanceResult;

			ExpressionResult[] argumentValues = EvaluateArguments (context);

			for (int i = 0; i < argumentValues.Length; i++)
			{
				ExpressionResult argumentValue = argumentValues[i];

				// Elements are added in argument order, and whatever the add method returns is
				// discarded.
				AddMethod.Invoke (instanceResult.Value, new object[] { argumentValue.Value });
			}

			return instanceResult;
		}

		public override Type Compile(ExpressionCompileContext context)
		{
			// emit the ctor.
			Type instanceType = context.ExecuteSubexpression (NewObjectExpression);

			IList<Expression> subexpressions = Arguments;
			// Callvirt is used for virtual add methods so that an override is dispatched; any
			// other method is called directly.
			OpCode opCode = AddMethod.IsVirtual ? OpCodes.Callvirt : OpCodes.Call;

			for (int i = 0; i < subexpressions.Count; i++)
			{
				Expression subexpression = subexpressions[i];

				// dup the instance because we need to return it at the end of all of the Adds.
				context.ILGenerator.Emit (OpCodes.Dup);

				// emit the expression that provides that element that should be added to the instance above.
				context.ExecuteSubexpression (subexpression);
				// Any value returned by the add method is popped. After every element
				// is added, only the collection remains on the stack.
				context.ILGenerator.Emit (opCode, AddMethod);
				if (AddMethod.ReturnType != typeof (void))
					context.ILGenerator.Emit (OpCodes.Pop);
			}

			return instanceType;
		}
	}
}

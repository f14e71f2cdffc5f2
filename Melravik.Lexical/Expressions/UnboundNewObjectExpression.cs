using System;
using System.Collections.Generic;
using System.Linq;
using Melravik.Lexical.Coding;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Creates an instance of a type given by a reference that is resolved against the scope; the
    /// constructor is chosen by the types of the evaluated arguments.
    /// </summary>
    public class UnboundNewObjectExpression : NewObjectExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnboundNewObjectExpression"/> class.
        /// </summary>
        /// <param name="type">The reference to the type to construct.</param>
        /// <param name="arguments">The constructor arguments.</param>
        public UnboundNewObjectExpression(TypeReference type, IList<Expression> arguments)
            : base(arguments)
        {
            ArgumentValidation.CheckNullArgument("type", type);

            Type = type;
        }

        /// <summary>
        /// Gets the reference to the type to construct.
        /// </summary>
        public TypeReference Type { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            System.Type type = Type.Resolve(context.Scope);
            ExpressionResult[] arguments = EvaluateArguments(context);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(type);

            var constructor = type.GetConstructor(arguments.Select(argument => argument.ResultType).ToArray());
            object[] values = arguments.Select(argument => argument.Value).ToArray();

            // A value type has no parameterless constructor to find; it is created zeroed.
            if (constructor == null && !(type.IsValueType && values.Length == 0)) throw new MissingMethodException(type.FullName, ".ctor");

            return new ExpressionResult(type, constructor == null ? Activator.CreateInstance(type) : constructor.Invoke(values));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Creates an instance through a constructor that is already bound.
    /// </summary>
    public class BoundConstructorExpression : NewObjectExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoundConstructorExpression"/> class.
        /// </summary>
        /// <param name="constructor">The constructor to invoke.</param>
        /// <param name="arguments">The constructor arguments.</param>
        public BoundConstructorExpression(ConstructorInfo constructor, IList<Expression> arguments)
            : base(arguments)
        {
            ArgumentValidation.CheckNullArgument("constructor", constructor);

            Constructor = constructor;
        }

        /// <summary>
        /// Gets the constructor invoked by the expression.
        /// </summary>
        public ConstructorInfo Constructor { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult[] arguments = EvaluateArguments(context);
            Type type = Constructor.DeclaringType;

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(type);

            return new ExpressionResult(type, Constructor.Invoke(arguments.Select(argument => argument.Value).ToArray()));
        }

        public override Type Compile(ExpressionCompileContext context)
        {
            Type type = Constructor.DeclaringType;

            Compile(context, type, Constructor);

            // A value type was built in place on the temporary the base prepared; the
            // constructor runs on its address, and the temporary is then loaded.
            if (type.IsValueType)
            {
                context.ILGenerator.Emit(OpCodes.Call, Constructor);
                context.GetTempVariable(type).EmitLoadValue(context);
            }

            return type;
        }
    }
}

using System.Collections.Generic;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Creates an object and then assigns its members, as in new T { A = a, B = b }.
    /// </summary>
    public class ObjectInitializerExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectInitializerExpression"/> class.
        /// </summary>
        /// <param name="newObject">The expression creating the object.</param>
        /// <param name="initializers">The member assignments, in order.</param>
        public ObjectInitializerExpression(NewObjectExpression newObject, IList<MemberInitializer> initializers)
        {
            ArgumentValidation.CheckNullArgument("newObject", newObject);
            ArgumentValidation.CheckNullArgument("initializers", initializers);

            NewObject = newObject;
            Initializers = initializers;
        }

        /// <summary>
        /// Gets the expression creating the object.
        /// </summary>
        public NewObjectExpression NewObject { get; private set; }

        /// <summary>
        /// Gets the member assignments, in order.
        /// </summary>
        public IList<MemberInitializer> Initializers { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult instance = context.ExecuteSubexpression(NewObject);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return instance;

            foreach (MemberInitializer initializer in Initializers)
            {
                object value = context.ExecuteSubexpression(initializer.Value).Value;

                if (initializer.Property != null) initializer.Property.SetValue(instance.Value, value, null);
                else initializer.Field.SetValue(instance.Value, value);
            }

            return instance;
        }
    }
}

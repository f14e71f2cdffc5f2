using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Refers to a property of an instance, or to a static property.
    /// </summary>
    public class PropertyReferenceExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyReferenceExpression"/> class.
        /// </summary>
        /// <param name="instance">The instance whose property is referenced, or null for a static property.</param>
        /// <param name="property">The referenced property.</param>
        public PropertyReferenceExpression(Expression instance, PropertyInfo property)
        {
            ArgumentValidation.CheckNullArgument("property", property);

            Instance = instance;
            Property = property;
        }

        /// <summary>
        /// Gets the instance whose property is referenced, or null for a static property.
        /// </summary>
        public Expression Instance { get; private set; }

        /// <summary>
        /// Gets the referenced property.
        /// </summary>
        public PropertyInfo Property { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult instance = Instance == null ? null : context.ExecuteSubexpression(Instance);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(Property.PropertyType);

            return new ExpressionResult(Property.PropertyType, Property.GetValue(instance == null ? null : instance.Value, null));
        }
    }
}

using System.Reflection;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Refers to a field of an instance, or to a static field. Two references to the same field of
    /// equal instances are equal, so they find the same pending assignment.
    /// </summary>
    public class FieldReferenceExpression : Expression, ISettableExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldReferenceExpression"/> class.
        /// </summary>
        /// <param name="instance">The instance whose field is referenced, or null for a static field.</param>
        /// <param name="field">The referenced field.</param>
        public FieldReferenceExpression(Expression instance, FieldInfo field)
        {
            ArgumentValidation.CheckNullArgument("field", field);

            Instance = instance;
            Field = field;
        }

        /// <summary>
        /// Gets the instance whose field is referenced, or null for a static field.
        /// </summary>
        public Expression Instance { get; private set; }

        /// <summary>
        /// Gets the referenced field.
        /// </summary>
        public FieldInfo Field { get; private set; }

        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult instance = Instance == null ? null : context.ExecuteSubexpression(Instance);

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(Field.FieldType);

            return new ExpressionResult(Field.FieldType, Field.GetValue(instance == null ? null : instance.Value));
        }

        public override bool Equals(object obj)
        {
            var other = obj as FieldReferenceExpression;

            return other != null && Field.Equals(other.Field) && Equals(Instance, other.Instance);
        }

        public override int GetHashCode()
        {
            return Field.GetHashCode() ^ (Instance == null ? 0 : Instance.GetHashCode());
        }
    }
}

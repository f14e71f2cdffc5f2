using System;
using System.Collections.Generic;
using System.Linq;

namespace Melravik.Lexical.Expressions
{
    /// <summary>
    /// Indexes an instance. Arguments[0] is the indexed instance and the remaining arguments are
    /// the indexes.
    /// </summary>
    public class IndexerExpression : ParameterizedExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndexerExpression"/> class.
        /// </summary>
        /// <param name="instance">The indexed instance.</param>
        /// <param name="indexes">The indexes.</param>
        public IndexerExpression(Expression instance, IList<Expression> indexes)
            : base(new[] { instance }.Concat(indexes).ToList())
        {
        }

        /// <summary>
        /// Arrays give their element; other instances are read through their Item indexer.
        /// </summary>
        public override ExpressionResult Evaluate(ExpressionEvaluateContext context)
        {
            ExpressionResult[] values = EvaluateArguments(context);
            ExpressionResult instance = values[0];
            ExpressionResult[] indexes = values.Skip(1).ToArray();

            if (instance.ResultType.IsArray)
            {
                Type elementType = instance.ResultType.GetElementType();

                if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(elementType);

                return new ExpressionResult(elementType, ((Array)instance.Value).GetValue(indexes.Select(index => Convert.ToInt32(index.Value)).ToArray()));
            }

            var indexer = instance.ResultType.GetProperty("Item", indexes.Select(index => index.ResultType).ToArray());

            if (indexer == null) throw new MissingMemberException(instance.ResultType.FullName, "Item");

            if (context.Options.HasFlag(EvaluationOptions.TypeInfoOnly)) return new ExpressionResult(indexer.PropertyType);

            return new ExpressionResult(indexer.PropertyType, indexer.GetValue(instance.Value, indexes.Select(index => index.Value).ToArray()));
        }

        public override string ToString()
        {
            return string.Format("{0}[{1}]", Arguments[0], string.Join(", ", Arguments.Skip(1)));
        }
    }
}

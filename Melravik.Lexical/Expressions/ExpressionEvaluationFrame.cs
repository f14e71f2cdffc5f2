/*
 * Holds one expression with the workspace it is evaluated in, plus a result slot; both inputs are
 * required and fixed once constructed.
 */
namespace Melravik.Lexical.Expressions {
    using System;

    public class ExpressionEvaluationFrame {
        public ExpressionEvaluationFrame(Workspace context, Expression expression) {
            ArgumentValidation.CheckNullArgument("context", context);
            ArgumentValidation.CheckNullArgument("expression", expression);
            this.Context = context;
            this.Expression = expression;
        }

        public Workspace Context { get; private set; }

        public Expression Expression { get; private set; }

        /// <summary>
        /// Stays null until a caller assigns it.
        /// </summary>
        public Object Result { get; set; }
    }
}

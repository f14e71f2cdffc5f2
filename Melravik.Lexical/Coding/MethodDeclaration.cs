using System.Collections.Generic;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Declares a method with its parameters and body.
    /// </summary>
    public class MethodDeclaration : TypeMemberDeclaration
    {
        /// <summary>
        /// Initializes a new instance of the MethodDeclaration type, with no parameters and an
        /// empty body.
        /// </summary>
        public MethodDeclaration()
        {
            this.Parameters = new List<ParameterDeclaration>();
            this.Statements = new List<Statement>();
        }

        /// <summary>
        /// Gets or sets the return type.
        /// </summary>
        public TypeReference ReturnType { get; set; }

        /// <summary>
        /// Gets the parameters, in order.
        /// </summary>
        public IList<ParameterDeclaration> Parameters { get; private set; }

        /// <summary>
        /// Gets the statements of the body.
        /// </summary>
        public IList<Statement> Statements { get; private set; }

        protected override void ValidateCore(CodingContext context)
        {
            if (this.ReturnType == null)
            {
                context.RecordError(new ValidationError(this, nameof(ReturnType), Messages.PropertyNotSetErrorMessage));
            }

            foreach (Statement statement in this.Statements)
            {
                statement.Validate(context);
            }
        }
    }
}

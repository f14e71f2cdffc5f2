using System.Collections.Generic;

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Declares a class, interface or struct with its members.
    /// </summary>
    public class ComplexTypeDeclaration : TypeMemberDeclaration
    {
        /// <summary>
        /// Initializes a new instance of the ComplexTypeDeclaration type, with no members.
        /// </summary>
        public ComplexTypeDeclaration()
        {
            this.Members = new List<TypeMemberDeclaration>();
        }

        /// <summary>
        /// Gets or sets the kind of the type.
        /// </summary>
        public ComplexTypeKind Kind { get; set; }

        /// <summary>
        /// Gets the members of the type.
        /// </summary>
        public IList<TypeMemberDeclaration> Members { get; private set; }

        protected override void ValidateCore(CodingContext context)
        {
            foreach (TypeMemberDeclaration member in this.Members)
            {
                member.Validate(context);
            }
        }
    }
}

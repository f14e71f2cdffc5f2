namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// The base of the declarations of a type's members, nested types included.
    /// </summary>
    public abstract class TypeMemberDeclaration : Element
    {
        /// <summary>
        /// Gets or sets the accessibility of the member.
        /// </summary>
        public MemberAccessLevel Access { get; set; }

        /// <summary>
        /// Gets or sets the name of the member.
        /// </summary>
        public string Name { get; set; }
    }
}

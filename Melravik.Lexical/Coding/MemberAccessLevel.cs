namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// The accessibility of a declared member.
    /// </summary>
    public enum MemberAccessLevel
    {
        Private,
        Family,
        Assembly,
        FamilyAndAssembly,
        Public
    }
}

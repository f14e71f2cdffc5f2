namespace Melravik.Mirror.CliMetadata.Signatures
{
    /// <summary>
    /// Describes the interface of an AST node that has custom modifiers.
    /// </summary>
    public interface ICustomModifierContainer
    {
        /// <summary>
        /// Required and optional modifiers are held as arrays of metadata tokens.
        /// </summary>
        int[] RequiredModifierTokens { get; set; }
        int[] OptionalModifierTokens { get; set; }
    }
}

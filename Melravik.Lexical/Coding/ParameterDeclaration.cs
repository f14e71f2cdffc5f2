namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Declares a method parameter.
    /// </summary>
    public class ParameterDeclaration
    {
        /// <summary>
        /// Gets or sets the type of the parameter.
        /// </summary>
        public TypeReference DataType { get; set; }

        /// <summary>
        /// Gets or sets the name of the parameter.
        /// </summary>
        public string Name { get; set; }
    }
}

namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Represents a standard imperative programming language statement
    /// </summary>
    public abstract class Statement : Element
    {
        /// <summary>
        /// Only derived statement kinds can be created; the constructor is protected so a bare
        /// statement cannot exist.
        /// </summary>
        protected Statement()
        { }
    }
}

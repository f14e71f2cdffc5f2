namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The sink that document builders write code into: runs of text tagged with their kind,
    /// references to members (which a view makes clickable), line breaks and indentation.
    /// Indentation is applied when the first text of a line is written.
    /// </summary>
    public interface ICodeWriter
    {
        /// <summary>
        /// Writes normal text.
        /// </summary>
        void WriteText(string text);

        void WriteText(string text, CodeTextType type);

        /// <summary>
        /// Writes <paramref name="text"/> as normal text that refers to <paramref name="member"/>
        /// (a member, an assembly or another navigation target).
        /// </summary>
        void WriteMemberReference(object member, string text);

        void WriteMemberReference(object member, string text, CodeTextType type);

        void WriteLineBreak();

        /// <summary>
        /// Indents the lines that follow by one more level.
        /// </summary>
        void Indent();

        void Outdent();

        /// <summary>
        /// At the start of a line, writes the current indentation now, so that a later Outdent
        /// does not change the indentation of this line.
        /// </summary>
        void EnsureIndent();
    }
}

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// A run of code text of one kind; a reference when it has a target. A line break is the run
    /// "\n".
    /// </summary>
    internal class CodeRun
    {
        public CodeRun(string text, CodeTextType type, object target)
        {
            Text = text;
            Type = type;
            Target = target;
        }

        public string Text { get; private set; }

        public CodeTextType Type { get; private set; }

        /// <summary>
        /// The member (or other navigation target) the text refers to; null for plain text.
        /// </summary>
        public object Target { get; private set; }
    }
}

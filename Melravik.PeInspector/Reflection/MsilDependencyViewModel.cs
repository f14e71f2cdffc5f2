namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// One row of a method's dependency list: the IL offset of the instruction, what it depends
    /// on (a type, a method, or a quoted string literal) and how it uses it (null for a string).
    /// </summary>
    internal class MsilDependencyViewModel
    {
        public MsilDependencyViewModel(int offset, object dependency, string usage)
        {
            this.Offset = offset;
            this.Dependency = dependency;
            this.Usage = usage;
        }

        public int Offset { get; private set; }

        public object Dependency { get; private set; }

        public string Usage { get; private set; }
    }
}

namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// A pattern for the element at one position of a sequence.
    /// </summary>
    internal abstract class ElementTemplate
    {
        protected ElementTemplate(int index)
        {
            this.Index = index;
        }

        /// <summary>
        /// The element's position, from 0.
        /// </summary>
        public int Index { get; private set; }

        public abstract bool InspectElement(object element);
    }
}

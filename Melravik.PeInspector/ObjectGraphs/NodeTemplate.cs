namespace Melravik.PeInspector.ObjectGraphs
{
    /// <summary>
    /// A pattern for one node of an object graph (an object, a value or a sequence) of type
    /// <typeparamref name="T"/>. The decompiler matches compiler shapes in its statement trees
    /// with these.
    /// </summary>
    internal abstract class NodeTemplate<T>
    {
        /// <summary>
        /// Tells whether the node matches; a template that captures keeps the matched node.
        /// </summary>
        public abstract bool Inspect(object node);
    }
}

namespace Melravik.Controls
{
    /// <summary>
    /// Interface to implement a tree node.
    /// </summary>
    public interface ITreeNode
    {
        /// <summary>
        /// Null is taken to mean a root node.
        /// </summary>
        ITreeNode Parent { get; }
        object Data { get; }
    }
}

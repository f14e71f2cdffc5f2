namespace Melravik.Lexical.Coding
{
    /// <summary>
    /// Specifies whether an event handler statement attaches or detaches its handler.
    /// </summary>
    public enum EventHandlerOperation
    {
        /// <summary>
        /// Attaches the handler (+=).
        /// </summary>
        Add,

        /// <summary>
        /// Detaches the handler (-=).
        /// </summary>
        Remove
    }
}

namespace Melravik
{
    /// <summary>
    /// Describes the importance of a message.
    /// </summary>
    public enum MessageSeverity
    {
        /// <summary>
        /// Describes an informational message with no intent to notify of a problem or success.
        /// </summary>
        Informational,

        /// <summary>
        /// Describes an intent to notify about a successful operation or condition.
        /// </summary>
        Success,

        /// <summary>
        /// Describes a message of a warning about a hazardious operation or condition.
        /// </summary>
        Warning,

        /// <summary>
        /// Describes a message of an error.
        /// </summary>
        Error
    }
}

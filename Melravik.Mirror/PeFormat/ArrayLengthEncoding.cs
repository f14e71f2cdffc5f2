namespace Melravik.Mirror.PeFormat
{
    /// <summary>
    /// Tells <see cref="StructSerializer"/> how many elements a string or array property holds.
    /// </summary>
    public enum ArrayLengthEncoding
    {
        /// <summary>
        /// Elements run up to a zero element, which is read and dropped. For strings the element is
        /// one encoding unit (two bytes for UTF-16).
        /// </summary>
        ZeroTerminated,

        /// <summary>
        /// The count is the value of another property of the same object, named by
        /// <see cref="SerializedArrayAttribute.LengthMember"/>: one read earlier or a computed one. For
        /// strings the count is in encoding units, and trailing zero characters are trimmed.
        /// </summary>
        ElementPrefixField
    }
}

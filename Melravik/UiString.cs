namespace Melravik
{
    /// <summary>
    /// Immutable display text. Every instance is made by FromString.
    /// </summary>
    public sealed class UiString
    {
        private UiString(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Returns a UiString holding the text, or null for a null text.
        /// </summary>
        public static UiString FromString(string value)
        {
            return value == null ? null : new UiString(value);
        }

        public static explicit operator string(UiString value)
        {
            return value == null ? null : value.Value;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}

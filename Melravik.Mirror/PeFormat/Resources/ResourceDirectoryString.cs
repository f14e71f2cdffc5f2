namespace Melravik.Mirror.PeFormat.Resources
{
    /// <summary>
    /// The name of a named resource directory entry: a length and as many UTF-16 characters.
    /// </summary>
    public class ResourceDirectoryString
    {
        public ushort Length { get; private set; }

        [SerializedArray(ArrayLengthEncoding.ElementPrefixField, nameof(Length))]
        public string Name { get; private set; }
    }
}

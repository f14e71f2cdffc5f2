namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// Keys of the images that are not metadata icons: the code tabs and the PE document's nodes.
    /// Each key names an image of the Images folder, like <see cref="MetadataIconKeys"/>.
    /// </summary>
    public static class ImageKeys
    {
        public static readonly string CSharpCode = "csharp_code";
        public static readonly string MsilCode = "msil_code";
        public static readonly string Xaml = "xaml";
        public static readonly string Section = "section";
        public static readonly string Sections = "sections";
        public static readonly string String = "string";
        public static readonly string Symbol = "symbol";
        public static readonly string Symbols = "symbols";
        public static readonly string Table = "table";
    }
}

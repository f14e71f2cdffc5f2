namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// The kind of a run of code text, by which a code view colours it. The Xml values serve the
    /// XAML document.
    /// </summary>
    public enum CodeTextType
    {
        Normal,
        Keyword,
        Operator,
        Declarator,
        Literal,
        Comment,
        XmlElementName,
        XmlAttributeName,
        XmlAttributeValue,
        XmlEntityName
    }
}

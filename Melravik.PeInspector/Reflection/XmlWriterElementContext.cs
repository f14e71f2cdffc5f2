using System;

namespace Melravik.PeInspector.Reflection
{
    /// <summary>
    /// An element that <see cref="XamlDocumentBuilder"/> has opened: the name for its end tag, the
    /// type it resolved to (for its attributes) and whether an attribute has been written yet.
    /// </summary>
    internal class XmlWriterElementContext
    {
        public XmlWriterElementContext(string localName, string ns, string prefix)
        {
            ElementName = localName;
            Prefix = prefix;
        }

        public string ElementName { get; private set; }

        public string Prefix { get; private set; }

        /// <summary>
        /// Null when the element's name does not resolve to a type.
        /// </summary>
        public Type Type { get; set; }

        public bool HasAttributes { get; set; }
    }
}
